/*
 * Shows year-wise maintenance summary rows and opens a detail page chosen by each row's rowtype.
 * Each time the page appears, it sets its title and reloads the rows from the server's sql
 * endpoint, ordered by yearfromto. Selecting a row passes its yearfromto and shortdetail to the
 * new page. A rowtype of 0 opens MaintenanceReceipt, 1 opens List_PendingMaintenance, 10 opens
 * List_TenantReceipt and 11 opens List_PendingTenantCharges; any other value opens nothing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class MaintenanceSelector : ContentPage
    {
        private ObservableCollection<ClsMaintenanceSelectionList> ListViewData;
        /// <summary>
        /// rID keeps the rowtype of the last selected row; isRowEven is the striping state, reset
        /// after every load.
        /// </summary>
        int rID; bool isRowEven;
        public MaintenanceSelector()
        {
            InitializeComponent();
            this.Appearing += _Appring;
        }
        private void _Appring(object sender, EventArgs e)
        {
            // The title is set here because selection clears it before pushing a page, so it comes
            // back when this page reappears.
            Title = "Maintenance Funds";
            LoadData();
        }
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsMaintenanceSelectionList data = (ClsMaintenanceSelectionList)e.SelectedItem;
                rID = data.rowtype;
                // The title is blanked before the push and restored by _Appring on return.
                Title = "";
                if (data.rowtype == 0)
                    Navigation.PushAsync(new MaintenanceReceipt(data.yearfromto, data.shortdetail));
                if (data.rowtype == 1)
                    Navigation.PushAsync(new List_PendingMaintenance(data.yearfromto, data.shortdetail));
                if (data.rowtype == 10)
                    Navigation.PushAsync(new List_TenantReceipt(data.yearfromto, data.shortdetail));
                if (data.rowtype == 11)
                    Navigation.PushAsync(new List_PendingTenantCharges(data.yearfromto, data.shortdetail));
            }
            ((ListView)sender).SelectedItem = null;
        }
        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so IsBusy goes back to false before the rows
            // arrive.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                string q = "select * from vw_list_yearwisemaintenance order by yearfromto";

                // initiatlize the object
                HttpClient client = new HttpClient();
                // then get the HttpResponseMessage object after Async call to the Web API

                HttpResponseMessage responseMessage = await client.GetAsync(InitData.URL + "sql?query=" + q);

                // Reading the contents of the Http Content
                var jsonData =
                    await responseMessage.Content.ReadAsStringAsync();

                // Deserialize those JSON results
                List<ClsMaintenanceSelectionList> rows = JsonConvert.DeserializeObject<List<ClsMaintenanceSelectionList>>(jsonData);
                ListViewData = new ObservableCollection<ClsMaintenanceSelectionList>(rows);
                // Unlike the receipt page, an empty result still replaces the list, so the view
                // shows no rows.
                ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            // Resetting here makes the first newly coloured cell after a load white.
            isRowEven = false;
            overlay.IsVisible = false;
        }
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null && viewCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    viewCell.View.BackgroundColor = Color.FromHex("#d5e8fb");
                }
                else
                {
                    viewCell.View.BackgroundColor = Color.White;
                }
                isRowEven = !isRowEven;
            }
        }
    }
}
