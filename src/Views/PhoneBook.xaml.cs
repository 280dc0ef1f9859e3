/*
 * Shows a phone book loaded from the server, ordered by block, with a search box that filters it
 * and a record count. Tapping an entry with no alternate number starts a call to its contact
 * number. An entry that has an alternate number opens a panel with both numbers, and each can be
 * tapped to dial. The search filters ListViewData in memory and does not query the server, so each
 * reload replaces the set that searching works on.
 */
using System;
using System.Net.Http;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace MyResident.Views
{
    public partial class PhoneBook : ContentPage
    {
        /// <summary>
        /// Full unfiltered list; searches filter from it, and an empty search restores it.
        /// </summary>
        private ObservableCollection<ClsPhoneBook> ListViewData;
        bool isRowEven;

        public PhoneBook()
        {
            InitializeComponent();
            BindingContext = this; //very impotant for binding data not exit

            // Only Android gets a fixed search bar height of 40.
            if (Device.RuntimePlatform == Device.Android) SearchinListView.HeightRequest = 40;
            LoadData();
        }

        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var Datas = (ClsPhoneBook)e.SelectedItem;
                // Only an empty string counts as no alternate number; a null alternateno goes to
                // the panel branch.
                if (Datas.alternateno == "")
                {
                    // Dials through a tel: URI handed to the platform by Launcher; the returned
                    // task is not awaited.
                    Launcher.OpenAsync(new System.Uri("tel:" + Datas.contactno));
                }
                else
                {
                    lblMobileNo.Text = Datas.contactno;
                    lblalternateno.Text = Datas.alternateno;

                    //Mobile No  
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // The lambda captures this entry's Datas, so the label dials the numbers of
                    // the entry selected last.
                    tapGestureRecognizer.Tapped += (s, et) => {
                        Launcher.OpenAsync(new System.Uri("tel:" + Datas.contactno));
                    };
                    // Clearing first removes the recognizer from an earlier selection, so one tap
                    // dials only the current entry's number.
                    lblMobileNo.GestureRecognizers.Clear();
                    lblMobileNo.GestureRecognizers.Add(tapGestureRecognizer);

                    //Alternate No
                    var tapGestureRecognizer1 = new TapGestureRecognizer();
                    tapGestureRecognizer1.Tapped += (s, et) => {
                        Launcher.OpenAsync(new System.Uri("tel:" + Datas.alternateno));
                    };
                    lblalternateno.GestureRecognizers.Clear();
                    lblalternateno.GestureRecognizers.Add(tapGestureRecognizer1);

                    View_ContactNos.IsVisible = true;
                }
            }
            ListDetail.SelectedItem = null;
        }
        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient hc = new HttpClient();
                var result = JsonConvert.DeserializeObject<List<ClsPhoneBook>>(await (await hc.GetAsync(InitData.URL+"sql?query=select * from vw_phonebook order by blockid")).Content.ReadAsStringAsync());

                ListViewData = new ObservableCollection<ClsPhoneBook>(result);
                ListDetail.ItemsSource = ListViewData;
                // The count covers the whole loaded list; SearchinListView_TextChanged updates it
                // while filtering.
                RecordCount.Text = $"Record(s) {ListViewData.Count()}";
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            overlay.IsVisible = false;
        }
        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            int iCount = 0;
            // Nothing can be filtered before the first load has finished.
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                iCount = ListViewData.Count();
            }
            else
            {
                // The match ignores case through ToUpper on both sides. For example, "a1" matches
                // block "A12" or a name containing "A1".
                var filterData = ListViewData.Where(x => x.blockno.ToUpper().Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListDetail.ItemsSource = filterData;
                // filterData is a deferred query, so Count runs the filter over ListViewData
                // again.
                iCount = filterData.Count();
            }
            RecordCount.Text = $"Record(s) {iCount}";
        }
        void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            // Only uncolored cells are painted and flip the toggle, so reused cells keep their
            // first color.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven == true)
                {
                    viewCell.View.BackgroundColor = Color.LightGray; //Preferred alternate color
                }
                else
                {
                    viewCell.View.BackgroundColor = Color.White; //Desired cell color
                }
                isRowEven = !isRowEven;
            }
        }
        void btnViewContact_Close_Clicked(object sender, EventArgs e)
        {
            View_ContactNos.IsVisible = false;
        }
    }
}
