/*
 * Code-behind for a tabbed page showing one block's details, share receipt and maintenance
 * receipts, with an add-receipt panel. The constructor starts four async loaders without awaiting
 * them; each fetches JSON from InitData.URL, deserializes it and fills controls. BtnAdd resets the
 * panel and prefills the pending amount, BtnSave validates the entries, and AddUpdateData posts
 * the form and reloads the receipt list. IsBusy and the overlay are shared: whichever call
 * finishes first can hide them while others still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockDetails : TabbedPage
    {
        /// <summary>
        /// Sent as recid by AddUpdateData; BtnAdd_Clicked resets it to 0 before each new entry.
        /// </summary>
        int mID;
        public BlockDetails()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML bindings such as IsBusy read the page's own
            // properties.
            BindingContext = this;
            IsBusy = true;            
            // These async void calls return at their first await, so the four requests overlap and
            // the constructor finishes before any data arrives.
            LoadData_Tab1();
            LoadData_Share();            
            LoadData_Tab2();
            LoadPickerData();

            // The extra section is shown only for user types 0 and 4; for others it keeps its XAML
            // visibility.
            if (InitData.UserType == 0 || InitData.UserType == 4)
            {
                FB_Stacked.IsVisible = true;
            }

        }

        /// <summary>
        /// Reads the block record by InitData.BlockID and copies only the first row into the name,
        /// contact and tenant fields; an empty list leaves the fields as they were.
        /// </summary>
        protected async void LoadData_Tab1()
        {
            IsBusy = true;
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(InitData.URL + "Block?id=" + InitData.BlockID.ToString());
                string result = await response.Content.ReadAsStringAsync();
                ObservableCollection<BlockMST> rows = new ObservableCollection<BlockMST>(JsonConvert.DeserializeObject<List<BlockMST>>(result));
                if (rows.Count > 0)
                {
                    BlockMST result1 = rows.FirstOrDefault();
                    txtName1.Text = result1.firstname;
                    txtName2.Text = result1.secondname;
                    txtContactNo.Text = result1.contactno;
                    txtTenant.Text = result1.tenantcount.ToString();
                }
            }
            catch (Exception ex)
            {
                // Network, HTTP-content or JSON errors land here and are shown as an alert instead
                // of escaping the async void method.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Unlike the block query this one is keyed by InitData.mLoginID, and only the first
        /// returned row is shown.
        /// </summary>
        protected async void LoadData_Share()
        {
            IsBusy = true;
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(InitData.URL + "Block/GetShareInfo?ID=" + InitData.mLoginID.ToString());
                string result = await response.Content.ReadAsStringAsync();
                ObservableCollection<ShareFund> rows = new ObservableCollection<ShareFund>(JsonConvert.DeserializeObject<List<ShareFund>>(result));
                if (rows.Count > 0)
                {
                    ShareFund result1 = rows.FirstOrDefault();
                    lblShareRecNo.Text = string.Format("Rec. No. : {0}", result1.recno);
                    // The inner format gives day, abbreviated month name and four-digit year
                    // before being wrapped in the label text.
                    lblShareRecDate.Text = string.Format("Date : {0}", string.Format("{0:dd-MMM-yyyy}", result1.recddate));
                    lblShareRecAmount.Text = string.Format("Amount : {0}", result1.sharefund);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Replaces the receipt list only when rows come back, so an empty response keeps the
        /// previously shown list. AddUpdateData also calls this after a save to refresh.
        /// </summary>
        protected async void LoadData_Tab2()
        {
            IsBusy = true;
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(InitData.URL + "Block/GetReceiptInfo?id=" + InitData.mLoginID.ToString());
                string result = await response.Content.ReadAsStringAsync();
                ObservableCollection<Maintenance1> rows = new ObservableCollection<Maintenance1>(JsonConvert.DeserializeObject<List<Maintenance1>>(result));
                if (rows.Count > 0)
                {
                    listDetail.ItemsSource = rows;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Fills the year and receipt-type pickers in sequence; each block has its own catch, so a
        /// failure in the first still lets the second run, and failures are ignored without an
        /// alert.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            // Load Year Range

            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response;

                response = await client.GetAsync(InitData.URL + "sql?query=select Distinct YearFromTo from YearMaintenance");
                string result = await response.Content.ReadAsStringAsync();
                ObservableCollection<ClsYearFromTo> rows = new ObservableCollection<ClsYearFromTo>(JsonConvert.DeserializeObject<List<ClsYearFromTo>>(result));
                if (rows.Count > 0)
                {
                    PicYear.ItemsSource = rows;
                }
            }
            catch (Exception)
            {

            }            

            // Rec. Type
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response;

                // The query returns two rows, one per literal, each exposed as TranType.
                response = await client.GetAsync(InitData.URL + "sql?query=select 'CA' as TranType union all select 'CH'");
                string result = await response.Content.ReadAsStringAsync();
                ObservableCollection<ClsTranType> rows = new ObservableCollection<ClsTranType>(JsonConvert.DeserializeObject<List<ClsTranType>>(result));
                if (rows.Count > 0)
                {
                    PicRecType.ItemsSource = rows;
                }
            }
            catch (Exception)
            {

            }            
            // Reached after both attempts whatever their outcome, so the overlay never stays on
            // from this method.
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Resets the entry panel to defaults, starts the pending-amount lookup without awaiting
        /// it, then shows the panel; TxtAmount is cleared first and refilled when the lookup
        /// returns.
        /// </summary>
        void BtnAdd_Clicked(object sender, EventArgs e)
        {
            TxtRecNo.Text = "";            
            PicYear.SelectedIndex = 0;
            mID = 0;

            PicRecDate.Date = DateTime.Today;
            PicRecType.SelectedIndex = 0;
            TxtAmount.Text = "";
            GetPendingAMount();

            AddEdit_Data.IsVisible = true;

        }

        void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        /// <summary>
        /// Both fields are checked before any highlighting, so both can be marked at once. Amount
        /// needs at least three characters: "50" fails, "500" passes; receipt number needs at least
        /// one.
        /// </summary>
        void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool isError;
            isError = false;
            bool isRecNoError = false;
            bool isAmountError = false;

            if (TxtAmount.Text == null)
            {
                isError = true;
                isAmountError = true;
            }
            else
            {
                if (TxtAmount.Text.Length < 3)
                {
                    isError = true;
                    isAmountError = true;
                }
            }

            if (TxtRecNo.Text == null)
            {
                isError = true;
                isRecNoError = true;
            }
            else
            {
                if (TxtRecNo.Text.Length < 1)
                {
                    isError = true;
                    isRecNoError = true;
                }
            }

            if (isError == false)
            {                
                // Only reached when neither check failed; saving runs asynchronously and this
                // handler returns at once.
                AddUpdateData();
            }
            else
            {
                if (isAmountError==true)
                {
                    TxtAmount.BackgroundColor = Color.Red;
                    TxtAmount.TextColor = Color.White;
                    // When both fields fail, the receipt-number block runs after this one, so
                    // focus ends on TxtRecNo.
                    TxtAmount.Focus();
                }
                if (isRecNoError==true)
                {
                    TxtRecNo.BackgroundColor = Color.Red;
                    TxtRecNo.TextColor = Color.White;
                    TxtRecNo.Focus();
                }
            }            
        }

        void BtnDelete_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Any edit clears the red error styling set by BtnSave_Clicked.
        /// </summary>
        void TxtRecNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtRecNo.BackgroundColor = Color.Transparent;
            TxtRecNo.TextColor = Color.Black;
        }
        void TxtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtAmount.BackgroundColor = Color.Transparent;
            TxtAmount.TextColor = Color.Black;
        }

        /// <summary>
        /// Builds a form-encoded body from the panel and posts it to the Maintenance endpoint. If a
        /// picker has no selection, indexing Items with -1 throws and the catch shows the message.
        /// </summary>
        private async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;
                HttpResponseMessage response;
                string result;

                var values = new Dictionary<string, string>
                    {
                      { "recid", mID.ToString() },
                      { "blockid", InitData.BlockID.ToString() },
                      { "recdate", PicRecDate.Date.ToString("dd-MMM-yyyy") },
                      { "rectype", PicRecType.Items[PicRecType.SelectedIndex] },                      
                      { "recno", TxtRecNo.Text },
                      { "amount", TxtAmount.Text },
                      { "bankname", TxtBankName.Text },
                      { "YearFromTo", PicYear.Items[PicYear.SelectedIndex] },
                      { "RecdBy",InitData.LoginID.ToString() }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpClient client = new HttpClient();
                response = await client.PostAsync(InitData.URL + "Maintenance", content);
                // A non-success status throws here, skipping the hide and reload below, so the
                // panel stays open with the user's entries.
                response.EnsureSuccessStatusCode();

                result = await response.Content.ReadAsStringAsync();                
                
                AddEdit_Data.IsVisible = false;
                // Not awaited: the list reloads in the background while the server's response text
                // is shown.
                LoadData_Tab2();
                overlay.IsVisible = false;
                await DisplayAlert("Information...", result, "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Asks the server for the block's summary row, where PendingAmount is TotalMaintenance
        /// minus TotalReceived (for example 1200 minus 800 gives 400), and prefills TxtAmount with
        /// it; errors are ignored, leaving the amount empty.
        /// </summary>
        private async void GetPendingAMount()
        {
            overlay.IsVisible = true;

            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response;
                response = await client.GetAsync(InitData.URL + "sql?query=select *, TotalMaintenance-TotalReceived as PendingAmount from vw_MaintenanceSummary where blockid=" + InitData.BlockID.ToString());
                string result = await response.Content.ReadAsStringAsync();

                ObservableCollection<ClsPendingMaintenanceAmount> rows = new ObservableCollection<ClsPendingMaintenanceAmount>(JsonConvert.DeserializeObject<List<ClsPendingMaintenanceAmount>>(result));
                if (rows.Count > 0)
                {
                    ClsPendingMaintenanceAmount result1 = rows.FirstOrDefault();
                    TxtAmount.Text = result1.PendingAmount.ToString();
                }
            }
            catch (Exception)
            {
                
            }

            overlay.IsVisible = false;
        }
    }
}
