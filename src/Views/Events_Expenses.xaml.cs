/*
 * Shows a page of expense records for one event alias, with their total, and lets users who have
 * edit rights add, change or delete entries through a form panel. The constructor stores the page
 * parameters, starts LoadData and then works out edit rights, which control the add button and
 * whether tapping a row opens the form. LoadData sends raw query text to the server's "sql"
 * endpoint, binds the returned rows and then fetches the sum separately. The fields rID and
 * ListViewData are shared across handlers: selecting a row or pressing add sets rID, and save or
 * delete post it before reloading.
 */
using MyResident.AppControls;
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
    public partial class Events_Expenses : ContentPage
    {
        /// <summary>
        /// Full unfiltered result of the last load; search filters always start from this list
        /// rather than from the rows currently shown.
        /// </summary>
        private ObservableCollection<ClsExpCollectionList> ListViewData;
        public int _FundsFor;
        private string _alias;
        private int rID;
        private int _permited_usertype;
        private int _eventsid;
        /// <summary>
        /// isRowEven keeps its value across reloads, so the shading sequence continues from
        /// wherever the previous list stopped.
        /// </summary>
        bool isRowEven, isEditRights;

        public Events_Expenses(int FundFor, string Title, string alias, int permited_usertype, int eventsid)
        {
            InitializeComponent();
            BindingContext = this;
            _FundsFor = FundFor;
            _alias = alias;
            _permited_usertype = permited_usertype;
            _eventsid = eventsid;
            base.Title = Title;
            // LoadData is async void and not awaited, so edit rights below are set before any data
            // arrives.
            this.LoadData();
            if (InitData.UserType == 0)
            {
                isEditRights = true;
            }
            // For example, with permited_usertype 2, UserType 2, FundFor 5 and eventsid 5, the
            // user gets edit rights; with eventsid 7 they get none unless UserType is 0.
            if (InitData.UserType == this._permited_usertype && this._FundsFor == this._eventsid)
            {
                isEditRights = true;
            }
            this.FloatingActionButton.IsVisible = isEditRights;
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isEditRights == true && e.SelectedItem != null)
            {
                ClsExpCollectionList item = (ClsExpCollectionList)e.SelectedItem;
                rID = (int)item.id;
                Amount.Text = item.amount.ToString();
                txtPayTo.Text = item.payto;
                txtRemarks.Text = item.remarks;
                picExpDate.Date = item.expdate;
                BtnDelete.IsVisible = true;
                AddEdit_Data.IsVisible = true;
            }

            // Clearing the selection lets the same row be tapped again; it also raises this
            // handler once more with a null item, which the check above skips.
            ListDetail.SelectedItem = null;
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData is not awaited, so IsBusy turns false as soon as the first request is under
            // way.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                // The alias is a prefix in a LIKE match, with single quotes doubled so O'Neil
                // becomes O''Neil. A null alias formats as nothing, leaving like '%', which
                // matches every row.
                string sqlcmd = string.Format("select * from vw_events_expense where funcname like '{0}%' order by id", this._alias?.Replace("'", "''"));
                var postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("sql", sqlcmd));
                HttpContent content = new FormUrlEncodedContent(postData);
                var _client = new HttpClient();
                // EnsureSuccessStatusCode turns a non-success reply into an exception, which the
                // catch below shows as an alert, leaving the previous list in place.
                var dta = JsonConvert.DeserializeObject<List<ClsExpCollectionList>>(await (await _client.PostAsync(InitData.URL + "sql", content)).EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                ListViewData = new ObservableCollection<ClsExpCollectionList>(dta);
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = String.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }

            try
            {
                string sqlcmd = string.Format("select sum(amount) as NetAmount from vw_events_expense where funcname like '{0}%'", this._alias?.Replace("'", "''"));
                var postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("sql", sqlcmd));
                HttpContent content = new FormUrlEncodedContent(postData);
                var _client = new HttpClient();
                // This request has no status check, and the empty catch discards any failure, so
                // the total label keeps its old text.
                var dta = new ObservableCollection<ClsExpenseNet>(JsonConvert.DeserializeObject<List<ClsExpenseNet>>(await (await _client.PostAsync(InitData.URL + "sql", content)).Content.ReadAsStringAsync()));
                if (dta.Count > 0)
                {
                    ClsExpenseNet net = dta.FirstOrDefault();
                    // Digits before the point are optional in this format, so 1234.5 shows as
                    // "1234.50" and 0.5 shows as ".50".
                    TotalAmount.Text = string.Format("Total : {0:#######.#0}", net.NetAmount);
                }
            }
            catch (Exception) { }


            overlay.IsVisible = false;

        }

        /// <summary>
        /// Only cells whose view still has the default colour are shaded and counted, so a cell
        /// that appears again keeps its first colour. Shading follows the order in which cells
        /// appear, not their index.
        /// </summary>
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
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

        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail.ItemsSource = ListViewData;
            }
            else if (ListViewData != null)
            {
                // The typed text is upper-cased before the Contains match, so it only finds payto
                // values that hold the text in upper case.
                var filterData = ListViewData.Where(x => x.payto != null && x.payto.Contains(e.NewTextValue.ToUpper()));
                ListDetail.ItemsSource = filterData;
            }
        }

        void ActionAddButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // rID 0 marks the form as a new entry. The date picker is not reset, so it keeps the
            // last date used.
            rID = 0;
            Amount.Text = "";
            txtPayTo.Text = "";
            txtRemarks.Text = "";
            BtnDelete.IsVisible = false;
            AddEdit_Data.IsVisible = true;
        }

        async void BtnSave_Clicked(System.Object sender, System.EventArgs e)
        {
            this.BtnSave.IsEnabled = false;
            // Only an empty amount is rejected here; any other text is posted unchanged for the
            // server to handle.
            if (!string.IsNullOrEmpty(Amount.Text))
            {
                overlay.IsVisible = true;
                try
                {
                    var postData = new List<KeyValuePair<string, string>>();
                    postData.Add(new KeyValuePair<string, string>("id", rID.ToString()));
                    postData.Add(new KeyValuePair<string, string>("fundfor", this._FundsFor.ToString()));
                    // The month abbreviation comes from the current culture.
                    postData.Add(new KeyValuePair<string, string>("expdate", picExpDate.Date.ToString("dd-MMM-yyyy")));
                    postData.Add(new KeyValuePair<string, string>("payto", txtPayTo.Text));
                    postData.Add(new KeyValuePair<string, string>("remarks", txtRemarks.Text));
                    postData.Add(new KeyValuePair<string, string>("amount", Amount.Text));
                    postData.Add(new KeyValuePair<string, string>("paidby", InitData.LoginID.ToString()));
                    HttpContent content = new FormUrlEncodedContent(postData);
                    var _client = new HttpClient();


                    string result = await (await _client.PostAsync(InitData.URL + "eventfunds/expense", content)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    this.AddEdit_Data.IsVisible = false;
                    LoadData();
                    await DisplayAlert("Response", result, "Close");
                }
                catch (Exception cx) { await DisplayAlert("Error", cx.Message, "Ok"); }
                overlay.IsVisible = false;
            }
            else
            {
                await DisplayAlert("Error", "Wrong Amount", "Ok");
            }
            // Re-enabled on both branches, whether the save was tried or the amount was rejected.
            this.BtnSave.IsEnabled = true;
        }

        async void BtnDelete_Clicked(System.Object sender, System.EventArgs e)
        {
            this.BtnDelete.IsEnabled = false;
            overlay.IsVisible = true;
            try
            {
                var postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("id", rID.ToString()));
                postData.Add(new KeyValuePair<string, string>("fundfor", this._FundsFor.ToString()));
                postData.Add(new KeyValuePair<string, string>("expdate", picExpDate.Date.ToString("dd-MMM-yyyy")));
                postData.Add(new KeyValuePair<string, string>("payto", txtPayTo.Text));
                postData.Add(new KeyValuePair<string, string>("remarks", txtRemarks.Text));
                // Delete posts the same fields as save, with the amount forced to "0". The
                // response status is not checked, so only a thrown exception shows an error.
                postData.Add(new KeyValuePair<string, string>("amount", "0"));
                postData.Add(new KeyValuePair<string, string>("paidby", InitData.LoginID.ToString()));
                HttpContent content = new FormUrlEncodedContent(postData);
                var _client = new HttpClient();


                await _client.PostAsync(InitData.URL + "EventFunds/Delete", content);
                LoadData();
            }
            catch (Exception cx) { await DisplayAlert("Error", cx.Message, "Ok"); }
            // The form closes even when the request failed.
            AddEdit_Data.IsVisible = false;
            overlay.IsVisible = false;
            BtnDelete.IsEnabled = true;
        }

        void BtnClose_Clicked(System.Object sender, System.EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        void TxtRemarks_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Each text change resets the editor to a transparent background with black text.
            var element = (Editor)sender;
            element.BackgroundColor = Color.Transparent;
            element.TextColor = Color.Black;
        }

    }
}
