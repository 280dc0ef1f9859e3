/*
 * Loads every row of vw_population, ordered by block and member name, into ListViewData, and shows
 * rows only while the search box holds text. LoadData stores the rows without binding them to
 * ListDetail, so the list stays empty until a search is typed. Each keystroke rebinds ListDetail
 * to the rows whose block number or member name contains the text, ignoring case. Clearing the box
 * empties the list again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MyResident.Views
{
    public partial class List_Persons : ContentPage
    {
        /// <summary>
        /// Rows from the last successful load; while it is null, the search handler does nothing.
        /// </summary>
        ObservableCollection<ClsPersonList> ListViewData;

     
        public List_Persons()
        {
            InitializeComponent();
            BindingContext = this;
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            LoadData();
        }

        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            // LoadData is not awaited, so IsBusy returns to false as soon as the request starts.
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                String mQuery = "select * from vw_population order by blockid, membername";
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql?query=" + mQuery);
                response.EnsureSuccessStatusCode();
                var response_data = await response.Content.ReadAsStringAsync();
                var mdata = JsonConvert.DeserializeObject<List<ClsPersonList>>(response_data);
                ListViewData  = new ObservableCollection<ClsPersonList>(mdata);
                
            }
            catch (Exception er)
            {
                await DisplayAlert("Error", er.Message, "Ok");
            }
            // The overlay is hidden after both success and error.
            overlay.IsVisible = false;

        }

        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // Empty search text shows no rows at all rather than the full list.
                ListDetail.ItemsSource = null;
            }
            else
            {
                ListDetail.ItemsSource = ListViewData.Where(x => x.blockno.ToUpper().Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()));
            }

        }
    }
}
