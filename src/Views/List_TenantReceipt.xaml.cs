/*
 * Shows the tenant receipts for one year range in a searchable list and lets some user types edit
 * a receipt in a form on the same page. LoadData fetches the receipts as JSON over HTTP into
 * ListViewData, and the search handler filters that collection. Tapping a row copies its values
 * into the form and into the mID, mcharge_id and memberID fields. Saving checks the receipt number
 * and amount, posts the form together with those IDs, then hides the form and reloads the list.
 * LoadPickerData fills the receipt type picker separately, so a row tapped before it finishes gets
 * no type selected.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class List_TenantReceipt : ContentPage
    {
        /// <summary>
        /// Keys copied from the last tapped receipt. They keep their values until another row is
        /// tapped, and AddUpdateData posts mID and mcharge_id from here.
        /// </summary>
        int memberID = 0;
        int mID = 0;
        int mcharge_id = 0;
        /// <summary>
        /// Full, unfiltered result of the last load. It stays null until a load succeeds, which the
        /// search handler checks before using it.
        /// </summary>
        private ObservableCollection<ClsTenantReceipt> ListViewData;

        /// <summary>
        /// One alternation flag is shared by every cell, so the stripes follow the order in which
        /// cells appear rather than the item index.
        /// </summary>
        bool isRowEven;
        /// <summary>
        /// Year range passed in by the caller and sent unchanged as the yearfromto query parameter
        /// on each load.
        /// </summary>
        string _yearfromto = "";
        public List_TenantReceipt(string yearfromto, string title)
        {
            InitializeComponent();
            BindingContext = this;
            Title = title;
            _yearfromto = yearfromto;
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }
            // Neither load is awaited, so both requests run at the same time and the page appears
            // before any data arrives.
            LoadData();
            LoadPickerData();
        }
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Only user types 0 and 4 get the edit form. For other users a tap just clears the
                // selection.
                if (InitData.UserType == 0 || InitData.UserType == 4)
                {
                    ClsTenantReceipt item = (ClsTenantReceipt)e.SelectedItem;
                    memberID = (int)item.memberid;
                    mcharge_id=(int)item.charge_id;
                    TxtRecNo.Text = item.recno;
                    mID = (int)item.id;
                    PicRecDate.Date=item.recdate;
                    // IndexOf gives -1 when the receipt type is not among the picker items, which
                    // leaves the picker with no selection.
                    PicRecType.SelectedIndex = PicRecType.Items.IndexOf(item.rectype);
                    TxtAmount.Text = item.amount.ToString();
                    TxtBankName.Text = item.bankname;
                    lblMemberName.Text = string.Format("( {0} ) : {1}", item.blockno, item.membername);
                    AddEdit_Data.IsVisible = true;
                }
                // Clearing the selection lets the same row be tapped again. The event this raises
                // carries a null item, which the check above ignores.
                ListDetail.SelectedItem = null;
            }
        }
        private void Handle_Refreshing(object sender, EventArgs e)
        {
            // LoadData is not awaited, so IsBusy is reset as soon as the request starts rather
            // than when the data arrives.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        protected async void LoadData()
        {
            try
            {
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL+ "Tenant/Receipts?yearfromto=" + _yearfromto);
                // A non-success HTTP status throws here and is reported through the alert in the
                // catch block.
                response.EnsureSuccessStatusCode();
                var res = await response.Content.ReadAsStringAsync();
                List<ClsTenantReceipt> post = JsonConvert.DeserializeObject<List<ClsTenantReceipt>>(res);
                ListViewData = new ObservableCollection<ClsTenantReceipt>(post);
                // An empty result leaves the list and count label showing the previous data.
                // ListViewData has already been replaced, so searches then run against the empty
                // set.
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                    RecordCount.Text = string.Format("Count : {0}", ListViewData.Count());
                }
            }
            catch (Exception exception)
            {
                await DisplayAlert("Error", exception.Message, "Ok");
            }
        }
        void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;

            // Only cells still at the default background are coloured. A cell that already has a
            // stripe keeps it and does not flip the flag again.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Xamarin.Forms.Color.Default)
            {
                viewCell.View.BackgroundColor =
                    isRowEven ? Xamarin.Forms.Color.LightGray : Xamarin.Forms.Color.White;
                isRowEven = !isRowEven;
            }
        }
        private async void LoadPickerData()
        {
            // The overlay covers the page until the request ends. Any failure is swallowed, and
            // the picker just stays empty.
            overlay.IsVisible = true;
            try
            {
                // The query asks the sql endpoint for two fixed transaction-type codes, returned
                // as rows of one column.
                var sql="select 'CA' as TranType union all select 'CH'";
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL+ "sql?query=" + sql);
                var res = await response.Content.ReadAsStringAsync();
                ObservableCollection<ClsTranType> post = new ObservableCollection<ClsTranType>(JsonConvert.DeserializeObject<List<ClsTranType>>(res));
                if (post.Count > 0)
                {
                    PicRecType.ItemsSource=post;
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }
        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ListViewData == null) return;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Count {0}", ListViewData.Count());

            }
            else
            {
                // The block number is matched as stored against the upper-cased text, while the
                // member name is upper-cased first. For example, typing ab matches a block number
                // containing AB and a name containing Ab.
                var res = ListViewData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper())
                                              || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper())
                                              );
                // res is a deferred query, so Count and the list each evaluate it again when they
                // enumerate it.
                ListDetail.ItemsSource = res;
                RecordCount.Text = string.Format("Count {0}", res.Count());
            }
        }
        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool FlagSave=false;
            bool AmountFlag=false;
            bool RecNoFlag = false;

            // The amount needs at least three characters and the receipt number at least one. For
            // example, an amount of 50 is rejected while 500 passes; the content itself is not
            // checked here.
            if(TxtAmount.Text==null)
            {
                FlagSave=true;
                AmountFlag=true;
            }
            else if(TxtAmount.Text.Length<3)
            {
                FlagSave=true;
                AmountFlag=true;
            }

            if(TxtRecNo.Text==null)
            {
                FlagSave=true;
                RecNoFlag=true;
            }
            else if(TxtRecNo.Text.Length<1)
            {
                FlagSave=true;
                RecNoFlag=true;
            }

            if(FlagSave==false)
            {
                AddUpdateData();
            }
            else
            {
                if(AmountFlag)
                {
                    TxtAmount.BackgroundColor=Color.Red;
                    TxtAmount.TextColor=Color.White;
                    TxtAmount.Focus();
                }
                // When both fields fail, the receipt number takes focus last and so keeps it.
                if(RecNoFlag)
                {
                    TxtRecNo.BackgroundColor=Color.Red;
                    TxtRecNo.TextColor=Color.White;                    
                    TxtRecNo.Focus();
                }
            }

        }
        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
        }
        private void TxtRecNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in the field clears the red error colouring set by BtnSave_Clicked.
            TxtRecNo.BackgroundColor=Color.Transparent;
            TxtRecNo.TextColor=Color.Black;
        }
        private void TxtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtAmount.BackgroundColor=Color.Transparent;
            TxtAmount.TextColor=Color.Black;
        }
        private async void AddUpdateData()
        {

            try
            {
                overlay.IsVisible = true;
                // rectype is read from the picker's selected index, so saving with nothing
                // selected throws and ends in the error alert. recdate is sent as day, abbreviated
                // month name and four-digit year, and recdby as the logged-in user's ID.
                var values = new FormUrlEncodedContent(new[] 
                {
                    new KeyValuePair<string, string>("id", mID.ToString()),
                    new KeyValuePair<string, string>("charge_id", mcharge_id.ToString()),
                    new KeyValuePair<string, string>("recdate", PicRecDate.Date.ToString("dd-MMM-yyyy")),
                    new KeyValuePair<string, string>("rectype", PicRecType.Items[PicRecType.SelectedIndex]),
                    new KeyValuePair<string, string>("recno", TxtRecNo.Text),
                    new KeyValuePair<string, string>("amount", TxtAmount.Text),
                    new KeyValuePair<string, string>("bankname", TxtBankName.Text),
                    new KeyValuePair<string, string>("recdby", InitData.LoginID.ToString())
                });
                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Tenant/Receipts", values);
                response.EnsureSuccessStatusCode();
                var res = await response.Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;
                // The reload is started without being awaited. The server's reply text is then
                // shown as the message.
                LoadData();
                await DisplayAlert("Message", res, "Ok");
                overlay.IsVisible = false;
            }
            catch (Exception exp)
            {
                // The overlay is hidden on the failure path as well, so a failed save does not
                // leave the page covered.
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", exp.Message, "Ok");
            }
        }
    }
}
