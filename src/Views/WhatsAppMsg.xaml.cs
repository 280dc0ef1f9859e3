/*
 * Loads active phone book entries that have a WhatsApp number and shows them in a searchable list
 * with a record count. Tapping an entry opens a WhatsApp chat with that contact. The full list is
 * kept in ListViewData, searching filters from it and updates the count, and pull-to-refresh
 * reloads it from the server.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MyResident.Views
{
    public partial class WhatsAppMsg : ContentPage
    {
        /// <summary>
        /// Unfiltered result of the last load. It is null until a load succeeds, which the search
        /// handler checks for.
        /// </summary>
        ObservableCollection<ClsPhoneBook> ListViewData;
        bool isRowEven;

        public WhatsAppMsg()
        {
            InitializeComponent();
            BindingContext = this;

            if (Device.RuntimePlatform == Device.Android)
                SearchinListView.HeightRequest = 40;

            LoadData();
        }
        //*******************************************************
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                string url = "https://wa.me/";
                ClsPhoneBook item = (ClsPhoneBook)e.SelectedItem;

                // Opens WhatsApp's click-to-chat address with the stored number appended. The
                // launch is not awaited, so the selection is cleared straight away.
                Launcher.OpenAsync(new Uri(url + item.whatsappno));
            }
            // Clearing the selection lets the same contact be tapped again.
            ListDetail.SelectedItem = null;
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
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
                // Keeps only active rows with a non-empty WhatsApp number, ordered by block id.
                string strSql = "select * from vw_phonebook where active=1 and whatsappno<>'' " +
                                 "order by blockid";

                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "sql?query=" + strSql);
                var response = await client.GetAsync(uri);
                string responseString = await response.Content.ReadAsStringAsync();
                List<ClsPhoneBook> getData = JsonConvert.DeserializeObject<List<ClsPhoneBook>>(responseString);
                ListViewData = new ObservableCollection<ClsPhoneBook>(getData);
                ListDetail.ItemsSource = ListViewData;
                // Counts all loaded records; for example, 42 rows show "Record(s) 42".
                RecordCount.Text = String.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }
        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            int count = 0;
            // Typing before the first load finishes changes nothing.
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                count = ListViewData.Count();
            }
            else
            {
                IEnumerable<ClsPhoneBook> list;
                // Same matching rule as the owner search: block numbers are compared as stored,
                // and names are compared in upper case.
                list = ListViewData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper()) || (x.membername).ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListDetail.ItemsSource = list;
                // The count comes from the filtered list, so it matches the rows shown.
                count = list.Count();
            }
            RecordCount.Text = String.Format("Record(s) {0}", count);
        }
        //Set row background color
        private void Cell_Appearing(object sender, EventArgs e)
        {

            var cell = (ViewCell)sender;
            // Rows keep their first colour, so the stripes follow the order in which rows first
            // appear.
            if (cell.View != null && cell.View.BackgroundColor == Color.Default)
            {
                cell.View.BackgroundColor = isRowEven ? Color.LightGray : Color.White;
                isRowEven = !isRowEven;
            }
        }

        private void btnViewContact_Close_Clicked(object sender, EventArgs e)
        {
            View_ContactNos.IsVisible = false;
        }
    }

}
