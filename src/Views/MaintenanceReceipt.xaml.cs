/*
 * Lists the maintenance receipts for one yearfromto value and lets users with edit rights change a
 * receipt. On every Appearing event, the page reloads the receipt list and the receipt-type picker
 * from the server's sql endpoint. Search filters the loaded list in memory by block number or
 * name. When the user type is 0 or 4, selecting a row copies its fields into the edit panel and
 * keeps its block and receipt ids. Save then checks the entries, posts the form to the Maintenance
 * endpoint and reloads the list. Rows get alternating backgrounds as their cells appear.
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
    public partial class MaintenanceReceipt : ContentPage
    {
        /// <summary>
        /// mBlockID and rID hold the ids of the row last opened for editing and are posted by
        /// AddUpdateData; isEditRights is set once in the constructor; isRowEven carries the
        /// striping state from cell to cell.
        /// </summary>
        int mBlockID, rID; bool isRowEven, isEditRights;
        string _yearfromto;
        /// <summary>
        /// Full result of the last load that returned rows; search filters against it, and it is
        /// null until a load succeeds, which the search handler checks.
        /// </summary>
        ObservableCollection<ClsMaintenanceReceipt> ListViewData;
        public MaintenanceReceipt(string yearfromto, string title)
        {
            InitializeComponent();
            BindingContext = this;

            Title = title;
            _yearfromto = yearfromto;
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            // Handling Appearing instead of loading in the constructor makes the data reload each
            // time the page comes back into view.
            this.Appearing += _Appearing;
            if (InitData.UserType == 0 || InitData.UserType == 4)
            {
                isEditRights = true;
            }
        }
        private void _Appearing(object sender, EventArgs e)
        {
            // Both loads are async void, so they run side by side, and each one hides the overlay
            // when it ends.
            overlay.IsVisible = true;
            LoadData();
            LoadPickerData();
        }
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with a null item, which
            // this check ignores; it also lets the same row be tapped again.
            if (e.SelectedItem != null)
            {
                if (isEditRights)
                {
                    ClsMaintenanceReceipt data = (ClsMaintenanceReceipt)e.SelectedItem;
                    mBlockID = (int)data.blockid;
                    TxtRecNo.Text = data.recno;
                    rID = (int)data.recid;
                    PicRecDate.Date = data.recdate;
                    // IndexOf returns -1 when the receipt type text is not among the picker items,
                    // which leaves the picker with no selection.
                    PicRecType.SelectedIndex = PicRecType.Items.IndexOf(data.rectype);
                    TxtAmount.Text = data.Amount.ToString();
                    TxtBankName.Text = data.bankname;
                    // The block number is shown in parentheses, followed by the member's first
                    // name.
                    lblMemberName.Text = string.Format("( {0} ) : {1}", data.blockno, data.firstName);
                    AddEdit_Data2.IsVisible = true;
                }
                ((ListView)sender).SelectedItem = null;
            }
        }
        void Handle_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so IsBusy is set back to false before the new
            // data arrives.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            try
            {
                // Single quotes in the year value are doubled to keep the SQL string literal
                // intact, and a null year becomes an empty string; rows come back ordered by
                // blockid.
                string q = "select * from vw_List_MaintenanceReceipt where yearfromto='" + (_yearfromto ?? "").Replace("'", "''") + "' order by blockid";
                // initiatlize the object
                HttpClient client = new HttpClient();
                // then get the HttpResponseMessage object after Async call to the Web API

                HttpResponseMessage responseMessage = await client.GetAsync(InitData.URL + "sql?query=" + q);

                // Reading the contents of the Http Content
                var jsonData =
                    await responseMessage.Content.ReadAsStringAsync();

                // Deserialize those JSON results
                List<ClsMaintenanceReceipt> listreceipt = JsonConvert.DeserializeObject<List<ClsMaintenanceReceipt>>(jsonData);
                ListViewData = new ObservableCollection<ClsMaintenanceReceipt>(listreceipt);

                // An empty result leaves the previous list and count on screen.
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                    RecordCount.Text = string.Format("Count : {0}", ListViewData.Count());
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                // A fixed two-row query returns the receipt type codes CA and CH in the TranType
                // column.
                string q = @"select 'CA' as TranType union all select 'CH'";
                // initiatlize the object
                HttpClient client = new HttpClient();
                // then get the HttpResponseMessage object after Async call to the Web API

                HttpResponseMessage responseMessage = await client.GetAsync(InitData.URL + "sql?query=" + q);

                // Reading the contents of the Http Content
                var jsonData =
                    await responseMessage.Content.ReadAsStringAsync();

                // Deserialize those JSON results
                ObservableCollection<ClsTranType> jList = new ObservableCollection<ClsTranType>(JsonConvert.DeserializeObject<List<ClsTranType>>(jsonData));

                if (jList.Count > 0)
                {
                    PicRecType.ItemsSource = jList;
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            // Only cells still on the default background are coloured, so a cell shown again keeps
            // its first colour, and the stripes follow the order in which cells first appear.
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
        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Count {0}", ListViewData.Count());
            }
            else
            {
                // Block numbers are compared against the upper-cased search text as stored, while
                // names are upper-cased on both sides; for example, typing "a1" matches a block
                // "A1" but not "a1". The query is deferred and is run again by Count and by the
                // list.
                var filterdata = ListViewData.Where(x => (x.blockno.Contains(e.NewTextValue.ToUpper())) || (x.firstName.ToUpper().Contains(e.NewTextValue.ToUpper())));
                ListDetail.ItemsSource = filterdata;
                RecordCount.Text = string.Format("Count {0}", filterdata.Count());
            }
        }
        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data2.IsVisible = false;
        }
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool isError = false, isAmountError = false, isRecNoError = false;
            // A null entry counts as empty; the amount needs at least 3 characters, so "50" fails
            // and "500" passes, and the receipt number needs at least 1.
            if (TxtAmount.Text == null) { isError = true; isAmountError = true; } else { if (TxtAmount.Text.Length < 3) { isError = true; isAmountError = true; } }
            if (TxtRecNo.Text == null) { isError = true; isRecNoError = true; } else { if (TxtRecNo.Text.Length < 1) { isError = true; isRecNoError = true; } }
            if (!isError)
            {
                AddUpdateData();
            }
            else
            {
                if (isAmountError)
                {
                    TxtAmount.BackgroundColor = Color.Red; TxtAmount.TextColor = Color.White; TxtAmount.Focus();
                }
                if (isRecNoError)
                {
                    // When both checks fail, focus ends on the receipt number because it is set
                    // last.
                    TxtRecNo.BackgroundColor = Color.Red; TxtRecNo.TextColor = Color.White; TxtRecNo.Focus();
                }
            }
        }
        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
        }
        private void TxtRecNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing again clears the red error highlight set by BtnSave_Clicked.
            TxtRecNo.BackgroundColor = Color.Transparent; TxtRecNo.TextColor = Color.Black;
        }
        private void TxtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtAmount.BackgroundColor = Color.Transparent; TxtAmount.TextColor = Color.Black;
        }
        private async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;
                var postData = new List<KeyValuePair<string, string>>();
                // recid and blockid come from the row last selected in ListDetail_ItemSelected.
                postData.Add(new KeyValuePair<string, string>("recid", rID.ToString()));
                postData.Add(new KeyValuePair<string, string>("blockid", mBlockID.ToString()));
                postData.Add(new KeyValuePair<string, string>("recdate", PicRecDate.Date.ToString("dd-MMM-yyyy")));
                // With no type selected the index is -1, and this lookup throws, which the catch
                // reports.
                postData.Add(new KeyValuePair<string, string>("rectype", PicRecType.Items[PicRecType.SelectedIndex]));
                postData.Add(new KeyValuePair<string, string>("recno", TxtRecNo.Text));
                postData.Add(new KeyValuePair<string, string>("amount", TxtAmount.Text));
                postData.Add(new KeyValuePair<string, string>("bankname", TxtBankName.Text));
                postData.Add(new KeyValuePair<string, string>("YearFromTo", _yearfromto));
                postData.Add(new KeyValuePair<string, string>("RecdBy", InitData.LoginID.ToString()));

                var content = new FormUrlEncodedContent(postData);
                HttpClient client = new HttpClient();
                HttpResponseMessage retResult = await client.PostAsync(InitData.URL + "Maintenance", content);
                // A non-success status throws here, before the panel closes, so the entries stay
                // open for another try.
                retResult.EnsureSuccessStatusCode();
                var retValue = await retResult.Content.ReadAsStringAsync();
                AddEdit_Data2.IsVisible = false;
                // The reload is not awaited; the alert shows the server's response text as is.
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("Information...", retValue, "Ok");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
    }
}
