/*
 * Lists flats with pending maintenance for one year range, and lets users of type 0 or 4 record a
 * payment against a selected row. The constructor stores the year range and title, then starts two
 * loads. LoadData fetches rows from a view filtered by that range, and LoadPickerData fills the
 * receipt-type picker from the server. Selecting a row fills the AddEdit_Data panel.
 * BtnSave_Clicked checks the entry fields, and if they pass, AddUpdateData posts the form to the
 * Maintenance endpoint and reloads the list. The search box filters the loaded rows in memory by
 * block number or first name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    public partial class List_PendingMaintenance : ContentPage
    {
        /// <summary>
        /// mBlockID is taken from the selected row, and mID is reset to zero on each selection;
        /// both are sent when saving.
        /// </summary>
        int mBlockID, mID;

        ObservableCollection<ClsPendingMaintenanceList> ListViewData;
        /// <summary>
        /// Alternating-shade flag, kept across Cell_Appearing calls for the life of the page.
        /// </summary>
        Boolean isRowEven;

        private string _yearfromto;

        public List_PendingMaintenance(string yearfromto, string title)
        {
            InitializeComponent();
            BindingContext = this;
            Title = title;
            _yearfromto = yearfromto;

            // The search bar gets a fixed height of 40 on Android only.
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            
            LoadData();
            LoadPickerData();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Other user types can tap rows but the entry panel does not open; the selection
                // is still cleared below.
                if (InitData.UserType == 0 || InitData.UserType == 4)
                {
                    ClsPendingMaintenanceList SelectedData = (ClsPendingMaintenanceList)e.SelectedItem;

                    mBlockID = (int)SelectedData.blockid;
                    // The form starts with an empty receipt number, today's date, the first picker
                    // entry and the pending amount, so the full outstanding amount can be saved as
                    // it is.
                    TxtRecNo.Text = "";
                    mID = 0;
                    PicRecDate.Date = DateTime.Today;
                    PicRecType.SelectedIndex = 0;
                    TxtAmount.Text = SelectedData.pendingamount.ToString();
                    lblMemberName.Text = string.Format("( {0} ) : {1}", SelectedData.blockno, SelectedData.firstname);

                    AddEdit_Data.IsVisible = true;
                }

                ListDetail.SelectedItem = null;
            }
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        protected async void LoadData()
        {
            try
            {
                // Single quotes in the year range are doubled before it is placed between quotes,
                // and a null range becomes an empty string. For example, 2019'20 becomes
                // '2019''20'.
                string sql = "select * from vw_list_pendingmaintenanceyearwise where yearfromto='" + (_yearfromto ?? "").Replace("'", "''") + "'";
                HttpClient hc = new HttpClient();
                HttpResponseMessage res = await hc.GetAsync(InitData.URL + "sql?query=" + sql);
                // A non-success status throws here, so the error alert is shown instead of an
                // attempt to parse the error body.
                res.EnsureSuccessStatusCode();
                string json = await res.Content.ReadAsStringAsync();

                List<ClsPendingMaintenanceList> rows = JsonConvert.DeserializeObject <List<ClsPendingMaintenanceList>> (json);

                ListViewData = new ObservableCollection<ClsPendingMaintenanceList>(rows);

                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Count : {0}", ListViewData.Count());
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous source and count.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell viewCell = (ViewCell)sender;

            if (viewCell.View != null)
            {
                if (viewCell.View.BackgroundColor == Color.Default)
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
        }
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;

            try
            {
                // The two transaction types come from a union query. If no rows come back, the
                // picker keeps any items it already had.
                string sql = "select 'CA' as TranType union all select 'CH'";
                HttpClient hc = new HttpClient();
                HttpResponseMessage res = await hc.GetAsync(InitData.URL + "sql?query=" + sql);
                string json = await res.Content.ReadAsStringAsync();
                ObservableCollection<ClsTranType> Data1 = new ObservableCollection<ClsTranType>(JsonConvert.DeserializeObject<List<ClsTranType>>(json));

                if (Data1.Count > 0)
                {
                    PicRecType.ItemsSource = Data1;
                }
            }
            catch (Exception)
            {
            }

            overlay.IsVisible = false;
        }
        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing is filtered until the first load has set ListViewData.
            if (ListViewData == null) return;
            if (String.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Count {0}", ListViewData.Count());
            }
            else
            {
                // The search text is upper-cased, and so is firstname, but blockno is compared as
                // stored. Name matching is therefore case-insensitive, while a block number
                // matches only where its stored letters are upper case. Typing a1 matches block A1
                // or any name containing A1.
                var filter =
                    from m in ListViewData
                    where m.blockno.Contains(e.NewTextValue.ToUpper()) || m.firstname.ToUpper().Contains(e.NewTextValue.ToUpper())
                    select m;

                // The query is lazy: Count() enumerates it once here, and the list view enumerates
                // it again.
                ListDetail.ItemsSource = filter;
                RecordCount.Text = string.Format("Count {0}", filter.Count());
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            Boolean voErrorOccurred = false;

            Boolean voErrorTxtAmount = false;
            Boolean voErrorTxtRecNo = false;

            // Only lengths are checked. The amount needs at least three characters, so 99 fails
            // and 100 passes, and the receipt number needs at least one.
            if (TxtAmount.Text == null)
            {
                voErrorOccurred = true;
                voErrorTxtAmount = true;
            }
            else
            {
                if (TxtAmount.Text.Length < 3)
                {
                    voErrorOccurred = true;
                    voErrorTxtAmount = true;
                }
            }

            if (TxtRecNo.Text == null)
            {
                voErrorOccurred = true;
                voErrorTxtRecNo = true;
            }
            else
            {
                if (TxtRecNo.Text.Length < 1)
                {
                    voErrorOccurred = true;
                    voErrorTxtRecNo = true;
                }
            }

            if (voErrorOccurred == false)
            {
                AddUpdateData();
            }
            else
            {
                // When both fields fail, both turn red and the receipt number is focused last, so
                // focus ends there.
                if (voErrorTxtAmount == true)
                {
                    TxtAmount.BackgroundColor = Color.Red;
                    TxtAmount.TextColor = Color.White;
                    TxtAmount.Focus();
                }
                if (voErrorTxtRecNo == true)
                {
                    TxtRecNo.BackgroundColor = Color.Red;
                    TxtRecNo.TextColor = Color.White;
                    TxtRecNo.Focus();
                }
                
            }
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
        }

        private void TxtRecNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in a field clears the red marking that BtnSave_Clicked set.
            TxtRecNo.BackgroundColor = Color.Transparent;
            TxtRecNo.TextColor = Color.Black;
        }

        private void TxtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtAmount.BackgroundColor = Color.Transparent;
            TxtAmount.TextColor = Color.Black;
        }

        private async void AddUpdateData()
        {
            try
            {

                overlay.IsVisible = true;

                // The date is sent as dd-MMM-yyyy and rectype as the picker's selected item text,
                // so SelectedIndex must point at a real item. A value of -1 throws, and the
                // exception lands in the catch below.
                var values = new Dictionary<string, string>
                {
                    { "recid", mID.ToString() },
                    { "blockid", mBlockID.ToString() },
                    { "recdate", PicRecDate.Date.ToString("dd-MMM-yyyy")},
                    { "rectype", PicRecType.Items[PicRecType.SelectedIndex]},
                    { "recno", TxtRecNo.Text},
                    { "amount", TxtAmount.Text},
                    { "bankname", TxtBankName.Text},
                    { "YearFromTo", _yearfromto},
                    { "RecdBy", InitData.LoginID.ToString()}
                };
                var content = new FormUrlEncodedContent(values);

                HttpClient hc = new HttpClient();
                HttpResponseMessage res = await hc.PostAsync(InitData.URL + "Maintenance", content);
                res.EnsureSuccessStatusCode();

                string result = await res.Content.ReadAsStringAsync();
                
                // The panel closes and the reload starts before the server's reply is shown;
                // LoadData is not awaited.
                AddEdit_Data.IsVisible = false;
                LoadData();

                overlay.IsVisible = false;

                await DisplayAlert("Information...", result, "Ok");
            }
            catch (Exception e)
            {
                // On failure the overlay is hidden and the panel stays open, so the same entry can
                // be saved again.
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", e.Message, "Ok");
            }
        }
    }
}
