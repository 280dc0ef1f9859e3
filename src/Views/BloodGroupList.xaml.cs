/*
 * Fetches blood group records as JSON from a stored-procedure query URL, holds them in memory and
 * shows only the records whose blood group matches the search text. Tapping a row opens the phone
 * dialer with that row's contact number. Rows are striped gray and white as they appear. The list
 * stays empty until at least two characters are typed.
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
    public partial class BloodGroupList : ContentPage
    {
        /// <summary>
        /// Set only by LoadData. It stays null, or keeps the last good load, when the request or
        /// JSON parsing throws.
        /// </summary>
        ObservableCollection<ClsBloodGroupList> ListViewData;

        /// <summary>
        /// Shared by all cells. It flips only when a cell gets its first color, so the stripe order
        /// follows the order cells appear.
        /// </summary>
        bool isRowEven = false;

        public BloodGroupList()
        {
            InitializeComponent();
            BindingContext = this;

            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }

            LoadData();
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ClsBloodGroupList obj = (ClsBloodGroupList)e.SelectedItem;
            if (obj == null)
                return;
            Xamarin.Essentials.Launcher.OpenAsync(new Uri("tel:" + obj.ContactNo));

        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData is async void and is not awaited, so IsBusy goes back to false before the
            // download finishes.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                var httpClient = new HttpClient();
                var _response = await httpClient.GetAsync(InitData.URL + "sql?query=sp_getbloodgrouplist");
                var _data = await _response.Content.ReadAsStringAsync();
                var _post = JsonConvert.DeserializeObject<List<ClsBloodGroupList>>(_data);
                // Only the in-memory collection is replaced, not ItemsSource, so new data shows on
                // the next search.
                ListViewData = new ObservableCollection<ClsBloodGroupList>(_post);
            }
            catch (Exception)
            {
            }


            overlay.IsVisible = false;

        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // A cell that already has a color keeps it and does not flip the stripe.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        viewCell.View.BackgroundColor = Color.LightGray;
                    else
                        viewCell.View.BackgroundColor = Color.White;

                    isRowEven = !isRowEven;
                }
            }
        }

        /// <summary>
        /// Text is upper-cased before matching, so typing "ab" matches "AB+" and "AB-". One
        /// character, or no data loaded yet, clears the list.
        /// </summary>
        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Check SearchText is not empty  
            if (string.IsNullOrEmpty(e.NewTextValue))
                ListDetail.ItemsSource = null;
            // Check SearchBar contain minimum 2 characters  
            else if (e.NewTextValue.Length >= 2 && ListViewData != null)
                ListDetail.ItemsSource = ListViewData.Where(x => x.BloodGroup != null && x.BloodGroup.Contains(e.NewTextValue.ToUpper()));
            else
                ListDetail.ItemsSource = null;
        }


    }
}
