/*
 * Shows tenant charges for one yearfromto value that still have an unpaid balance, and lets
 * permitted users record a receipt against one. The constructor loads the charge list and the
 * receipt-type choices. Tapping a row fills the AddEdit_Data form with that row's pending amount
 * and member. BtnSave_Clicked checks the form, and AddUpdateData posts the receipt and reloads the
 * list. ListViewData holds the last loaded rows and is what the search box filters, while
 * mcharge_id and mID carry the chosen row into the post.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;

namespace MyResident.Views
{
    public partial class List_PendingTenantCharges : ContentPage
    {
        int memberID;
        int mID;
        /// <summary>
        /// Id of the charge picked in Handle_ItemSelected; it is sent as charge_id when a receipt
        /// is saved.
        /// </summary>
        int mcharge_id;
        /// <summary>
        /// Full result of the last successful LoadData; the search box filters this instead of
        /// querying again, and it stays null until the first load succeeds.
        /// </summary>
        ObservableCollection<ClsPendingTenantCharges> ListViewData;
        /// <summary>
        /// Flipped by Cell_Appearing so that consecutive painted rows alternate between two shades.
        /// </summary>
        bool isRowEven;
        String _yearfromto;
        
        public List_PendingTenantCharges( String yearfromto , String title)
        {
            InitializeComponent();
            BindingContext = this;
            Title = title;
            _yearfromto = yearfromto;
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            // Both loads are async void and are not awaited, so the page appears before any data
            // arrives.
            LoadData();
            LoadPickerData();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Only user types 0 and 4 get the receipt form; for any other user a tap just
                // clears the selection.
                if (InitData.UserType == 0 || InitData.UserType == 4)
                {
                    ClsPendingTenantCharges charge = (ClsPendingTenantCharges)e.SelectedItem;
                    memberID = (int)charge.memberid;
                    mcharge_id = (int)charge.id;

                    TxtRecNo.Text = "";
                    // mID is reset to 0 here and is not set to anything else, so every save sends
                    // id 0.
                    mID = 0;
                    PicRecDate.Date = DateTime.Today;
                    PicRecType.SelectedIndex = 0;
                    // The amount defaults to the whole outstanding balance; for example,
                    // yearamount 5000 and recdamount 2000 prefill 3000.
                    TxtAmount.Text = charge.pendingamount.ToString();
                    lblMemberName.Text = String.Format("( {0} ) : {1}",charge.blockno, charge.membername)  ;
                    AddEdit_Data.IsVisible = true;
                }
                // Clearing the selection lets the same row be tapped again, since ItemSelected
                // fires only when the selection changes.
                ListDetail.SelectedItem = null;
            }
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            // LoadData is not awaited, so IsBusy returns to false as soon as the request starts.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            try
            {
                // pendingamount is yearamount minus recdamount, and only rows where it is above
                // zero come back. Single quotes in the year value are doubled (a'b becomes a''b),
                // and a null year is sent as empty text.
                String mQuery = "select *, (yearamount-recdamount) as pendingamount from vw_tenant_charges where (yearamount-recdamount)>0 and yearfromto='" + (_yearfromto ?? "").Replace("'", "''") +"'";
                HttpClient client = new HttpClient();
                // The query text is appended to the sql endpoint, and the reply is read as a JSON
                // array of charge rows.
                var response = await client.GetAsync(InitData.URL + "sql?query=" + mQuery);
                response.EnsureSuccessStatusCode();
                var response_data = await response.Content.ReadAsStringAsync();
                var mdata = JsonConvert.DeserializeObject<List<ClsPendingTenantCharges>>(response_data);

                ListViewData = new ObservableCollection<ClsPendingTenantCharges>(mdata);
                ListDetail.ItemsSource = ListViewData;
                // A failed request, a bad status or a JSON parse error all land in the catch as an
                // alert, leaving the previous list in place.
                RecordCount.Text = String.Format("Count : {0}", ListViewData.Count());
            }
            catch (Exception er)
            {
                await DisplayAlert("Error", er.Message, "Ok");
            }
        }

        void Cell_Appearing(object sender, System.EventArgs e)
        {
            var viewCell = (ViewCell)sender;

            // Only cells still at the default colour are painted, so a reappearing cell keeps its
            // shade; the alternation follows the order in which cells appear, not the row index.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    viewCell.View.BackgroundColor = Color.LightGray;
                }
                else
                {
                    viewCell.View.BackgroundColor = Color.White;
                }

                isRowEven = !isRowEven;
            }
        }

        private async void LoadPickerData()
        {
            // The overlay covers the page until the receipt-type query finishes.
            overlay.IsVisible = true;
            try
            {
                // The query just yields two rows, CA and CH, which become the receipt-type
                // choices.
                String mQuery = "select 'CA' as TranType " +
                    "union all " +
                    "select 'CH'";
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql?query=" + mQuery);
                var response_data = await response.Content.ReadAsStringAsync();
                ObservableCollection<ClsTranType> responseFromServer = new ObservableCollection<ClsTranType>(JsonConvert.DeserializeObject<List<ClsTranType>>(response_data));

                // With an empty result or any error, the picker keeps its previous items, and the
                // error is not shown.
                if ((responseFromServer.Count > 0))
                {
                    PicRecType.ItemsSource = responseFromServer;
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;
        }

        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Before the first load completes there is nothing to filter.
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Count {0}", ListViewData.Count());
            }
            else
            {
                // membername is upper-cased before matching but blockno is not, so a block number
                // matches only when its stored text contains the upper-cased search text.
                var display_data = ListViewData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListDetail.ItemsSource = display_data;
                RecordCount.Text = String.Format("Count {0}", display_data.Count());
            }

        }

     
        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool hasError = false;

            bool varTxtRecNo = false;
            bool varTxtAmount = false;

            // Amount must be at least three characters long, so 99 is refused and 100 accepted;
            // only the length is checked, not the numeric value.
            if (TxtAmount.Text == null)
            {
                hasError = true;
                varTxtAmount = true;
            }
            else if (TxtAmount.Text.Length < 3)
            {
                hasError = true;
                varTxtAmount = true;
            }

            // Any non-empty receipt number passes.
            if (TxtRecNo.Text == null)
            {
                hasError = true;
                varTxtRecNo = true;
            }
            else if (TxtRecNo.Text.Length < 1)
            {
                hasError = true;
                varTxtRecNo = true;
            }

            if (!hasError)
            {
                AddUpdateData();
            }
            else
            {
                if (varTxtAmount)
                {
                    TxtAmount.BackgroundColor = Color.Red;
                    TxtAmount.TextColor = Color.White;
                    TxtAmount.Focus();
                }

                // When both fields fail, TxtRecNo ends up with focus because it is focused last.
                if (varTxtRecNo)
                {
                    TxtRecNo.BackgroundColor = Color.Red;
                    TxtRecNo.TextColor = Color.White;
                    TxtRecNo.Focus();
                }
            }
        }
    

        void BtnDelete_Clicked(object sender, System.EventArgs e)
        {

        }

        void TxtRecNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing into the field clears the red error styling set by BtnSave_Clicked.
            TxtRecNo.BackgroundColor = Color.Transparent;
            TxtRecNo.TextColor = Color.Black;
        }

        void TxtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtAmount.BackgroundColor = Color.Transparent;
            TxtAmount.TextColor = Color.Black;
        }

        private async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;
                // recdate is sent as day, abbreviated month name and four-digit year; rectype is
                // the text of the selected picker item; recdby is the logged-in user's id.
                var values = new Dictionary<string, string>
                {
                    { "id", mID.ToString() },
                    { "charge_id", mcharge_id.ToString() },
                    { "recdate", PicRecDate.Date.ToString("dd-MMM-yyyy") },
                    { "rectype", PicRecType.Items[PicRecType.SelectedIndex] },
                    { "recno", TxtRecNo.Text},
                    { "amount", TxtAmount.Text },
                    { "bankname", TxtBankName.Text },
                    { "recdby", InitData.LoginID.ToString() }
                };
                var content = new FormUrlEncodedContent(values);
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Tenant/Receipts", content);
                // A non-success status throws here, so the form stays open and the error alert is
                // shown instead.
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;
                // The list reloads before the server's reply text is shown, so the paid row drops
                // out once its balance is no longer above zero.
                LoadData();
                await DisplayAlert("Message", responseString, "Ok");
                overlay.IsVisible = false;
            }
            catch (Exception er)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", er.Message, "Ok");
            }
        }
    }
}
