/*
 * Fetches block records from the server's sql endpoint and lists them with a search filter.
 * Selecting a row opens a BlockOwner page for that block, and user types 0 and 8 can edit a
 * block's first and second names. LoadData fills ListViewData, which the search handler filters.
 * An Edit action stores the row's id in mBlockID, and the save handler posts that id and reloads
 * the list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockMaster : ContentPage
    {
        /// <summary>
        /// Stays null until the first successful load; the search handler checks for that.
        /// </summary>
        ObservableCollection<_BlockMaster> ListViewData;
        /// <summary>
        /// Flips each time an uncoloured cell appears, so colours alternate in the order cells
        /// appear.
        /// </summary>
        bool isRowEven = false;
        /// <summary>
        /// BlockID of the row last chosen through Edit; stays 0 until Edit is used, and the save
        /// posts it.
        /// </summary>
        int mBlockID = 0;

        public BlockMaster()
        {
            InitializeComponent();

           if (Device.RuntimePlatform == Device.Android) SearchinListView.HeightRequest = 40;

            LoadData();
            Appearing += _Appring;
        }
        void _Appring(object sender, EventArgs e)
        {
            Title = "Block Master";
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the default back navigation go ahead.
            InitData.mLoginID = InitData.LoginID;
            return false;
        }
        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
            }
            else
            {
                // Case-insensitive substring match on BlockNo or FirstName, so typing "a1" keeps a
                // row with BlockNo "A12".
                ListDetail.ItemsSource = ListViewData.Where(x => x.BlockNo.ToUpper().Contains(e.NewTextValue.ToUpper()) ||
                                                            x.FirstName.ToUpper().Contains(e.NewTextValue.ToUpper()));
            }
        }
        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                this.Title = "";
                _BlockMaster item = (_BlockMaster)e.SelectedItem;
                // Clearing the selection lets the same row be tapped again. It raises this handler
                // once more with null, which the guard above skips.
                ListDetail.SelectedItem = null;

                Navigation.PushAsync(new BlockOwner((int)item.BlockID));
            }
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
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql?query=select * from vw_blockmaster order by blockid");
                var res = await response.Content.ReadAsStringAsync();
                List<_BlockMaster> items = JsonConvert.DeserializeObject<List<_BlockMaster>>(res);

                // The list is replaced on each load. When the result is empty, ItemsSource keeps
                // showing the previous data.
                ListViewData = new ObservableCollection<_BlockMaster>(items);

                if (ListViewData.Count > 0)
                { ListDetail.ItemsSource = ListViewData; }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            // Runs after both success and the error alert, so the overlay never stays up after a
            // load ends.
            overlay.IsVisible = false;
        }
        void Cell_Appearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            // Only cells still at the default colour are painted. An already coloured cell keeps
            // its colour and does not flip the toggle.
            if (cell.View != null && cell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    cell.View.BackgroundColor = Color.LightGray;
                }
                else
                {
                    cell.View.BackgroundColor = Color.White;
                }

                isRowEven = !isRowEven;
            }
        }
        protected void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            ViewCell viewCell = (ViewCell)sender;
            if(viewCell.BindingContext is _BlockMaster)
            {
                // Only user types 0 and 8 get the Edit context action.
                if (InitData.UserType == 0 || InitData.UserType == 8)
                {
                    var menuItem = new MenuItem();
                    menuItem.Clicked += MenuItem_Edit_Clicked;
                    menuItem.Text = "Edit";
                    menuItem.IsDestructive = true;
                    menuItem.CommandParameter = viewCell.BindingContext;
                    viewCell.ContextActions.Add(menuItem);
                }
            }
        }
        void MenuItem_Edit_Clicked(object sender, EventArgs e)
        {
            // CommandParameter holds the row that was bound when the menu item was created.
            _BlockMaster item = (_BlockMaster)((MenuItem)sender).CommandParameter;

            mBlockID = (int)item.BlockID;

            EditFirstName.Text = item.FirstName;
            EditSecondName.Text = item.SecondName;

            AddEdit_OwnerData.IsVisible = true;
        }

        async void BtnOwner_Save_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                var values = new[]
                {
                    new KeyValuePair<string, string>("blockid", mBlockID.ToString()),
                    new KeyValuePair<string, string>("firstname", EditFirstName.Text ),
                    new KeyValuePair<string, string>("secondname", EditSecondName.Text ),
                };

                FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "block", content);
                // A non-success status throws into the catch, so the editor stays open with its
                // text.
                response.EnsureSuccessStatusCode();
                var res = await response.Content.ReadAsStringAsync();

                // Not awaited, so the reload runs while the server's reply is shown.
                LoadData();

                await DisplayAlert("Message", res, "Ok");
                AddEdit_OwnerData.IsVisible = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }
        void BtnOwner_Close_Clicked(object sender, EventArgs e)
        {
            // Hides the editor without saving; mBlockID keeps the last chosen id.
            AddEdit_OwnerData.IsVisible = false;
        }
    }
}
