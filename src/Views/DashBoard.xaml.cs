/*
 * Hosts a master-detail dashboard whose menu list replaces the detail area with a new navigation
 * page built from the tapped item's type, then closes the menu.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoard : MasterDetailPage
    {
        public DashBoard()
        {
            InitializeComponent();
            this.IsPresented = false;
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            Appearing += _Appring;
        }

        void _Appring(object sender, EventArgs e)
        {
            this.Title = "Home";
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as DashBoardMenuItem;
            // Clearing the selection at the end raises this event again with a null item, which
            // returns here.
            if(item == null)
            {
                return;
            }
            // The item's type needs a public parameterless constructor and must derive from Page,
            // or this line throws.
            var page = (Page)Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;
            Detail = new NavigationPage(page);
            IsPresented = false;
            IsPresentedChanged += OnPresentedChanged;

            MasterPage.ListView.SelectedItem = null;

        }

        void OnPresentedChanged(object sender, EventArgs e)
        {
            InitData.mLoginID = InitData.LoginID;
        }
    }
}
