/*
 * Lists fund receipts whose function name starts with the given alias, with a search box, a
 * progress bar comparing the receipt count with active members, and a running total. Users with
 * edit rights can add, edit and delete receipts. Reads send SQL text as a GET to InitData.URL +
 * "sql" and deserialize the JSON into lists, while saves and deletes post to the EventFunds
 * endpoint and then call LoadData again. The fields rID and mID hold the receipt and member being
 * edited, so a list selection or the add button must set them before any save or delete.
 * AddEdit_Data2 edits receipts tied to a member, and AddEdit_Data3 edits receipts from other
 * payers whose name is typed in.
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
    public partial class EventFundCollection : ContentPage
    {
        /// <summary>
        /// Full receipt list from the last LoadData; the search handler filters from it, and an
        /// empty search text restores it.
        /// </summary>
        ObservableCollection<ClsEventsCollectionList> ListViewData;
        ObservableCollection<ClsMemberMst> MemberMstData;
        /// <summary>
        /// Member id sent with every save; it is set by a receipt or member selection and reset to
        /// 0 by the add button.
        /// </summary>
        int mID;
        /// <summary>
        /// Alternating colour flag that lasts for the page's lifetime, so row colours follow the
        /// order in which cells first appear, not their index.
        /// </summary>
        bool isRowEven;
        bool isEditRights = false;
        /// <summary>
        /// Sent as the fundfor field on save and delete; the value 1 also reveals the persons
        /// fields in both edit panels.
        /// </summary>
        public int _FundsFor;
        string _alias;
        string _title;
        /// <summary>
        /// Receipt id sent as the id field on save and delete; a list selection sets it and the add
        /// button sets it to 0.
        /// </summary>
        int rID = 0;
        int _permited_usertype;
        int _eventsid;

        /// <summary>
        /// Contact number as loaded into txtMobile; BtnSave_Clicked compares against it to decide
        /// whether the member's number must be updated first.
        /// </summary>
        public string _contactno = "";

        public EventFundCollection(int FundFor, string Title, string alias, int permited_usertype, int eventsid)
        {
            InitializeComponent();
            BindingContext = this;
            // Gives the search bar a fixed height on Android only.
            if(Device.RuntimePlatform == Device.Android){ SearchinListView.HeightRequest = 40; }
            _FundsFor = FundFor;
            _alias = alias;
            _permited_usertype = permited_usertype;
            _eventsid = eventsid;
            _title = Title;
            // The title is reapplied on every appearing because the navigation handlers blank it
            // before pushing another page.
            this.Appearing += _Appring;

            // When FundFor is 1, the persons fields are shown in both the member panel and the
            // other-payer panel.
            if (_FundsFor == 1)
            {
                TitlePersons.IsVisible = true;
                TitlePersons3.IsVisible = true;
                PersonEntry.IsVisible = true;
                PersonEntry3.IsVisible = true;
            }
            // Both loaders are async void, so the constructor carries on to the rights checks
            // before any data arrives.
            LoadData();
            LoadMembers();
            // User type 0 always gets edit rights; any other type needs to equal permited_usertype
            // with FundFor equal to eventsid, and otherwise the summary and add buttons stay
            // hidden.
            if (InitData.UserType == 0) { this.isEditRights = true; }
            if (InitData.UserType == _permited_usertype && _FundsFor==_eventsid) { this.isEditRights = true; }
            btnSummary.IsVisible = isEditRights;
            FloatingActionButton.IsVisible = isEditRights;
        }
        private void _Appring(object sender, EventArgs e)
        {
            this.Title = _title;
        }
        /// <summary>
        /// Opens an edit panel for a tapped receipt, but only with edit rights. A non-zero memberid
        /// picks the member panel; for example, memberid 12 fills mobile, amount, persons and
        /// receipt number, whereas memberid 0 fills the other-payer panel with recdfrom.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isEditRights && e.SelectedItem != null)
            {
                ClsEventsCollectionList rs = (ClsEventsCollectionList)e.SelectedItem;
                rID = (int)rs.id;
                mID = (int)rs.memberid;
                if (rs.memberid != 0)
                {
                    // Member receipts carry no typed payer name, so recdfrom is cleared and is
                    // posted empty on save.
                    this.txtRecdFrom.Text = "";
                    this.txtMobile.Text = rs.contactno;
                    _contactno = this.txtMobile.Text;
                    this.Amount.Text = rs.amount.ToString();
                    this.txtPersons.Text = rs.persons.ToString();
                    this.txtPersons_fast.Text = rs.persons_fast.ToString();
                    this.txtRecNo.Text = rs.recno.ToString();
                    // Delete is offered only on the member panel path.
                    BtnDelete.IsVisible = true;
                    lblMemberName.Text = string.Format("( {0} ) : {1}", rs.blockno, rs.membername);
                    AddEdit_Data2.IsVisible = true;
                }
                else
                {
                    this.txtRecNo3.Text = rs.recno.ToString();
                    this.txtRecdFrom.Text = rs.recdfrom;
                    this.Amount3.Text = rs.amount.ToString();
                    AddEdit_Data3.IsVisible = true;
                }
            }
            // Clearing the selection lets the same row be tapped again; the event then fires with
            // null and is ignored by the check above.
            this.ListDetail.SelectedItem = null;
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            this.IsBusy = true;
            LoadData();
            this.IsBusy = false;
        }

        /// <summary>
        /// Runs three independent requests in turn: the receipt list, the active-member count and
        /// the amount total. Only a failure of the first shows an alert, and the overlay stays up
        /// until all three finish.
        /// </summary>
        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                // Quotes in the alias are doubled so it stays inside the SQL string literal, and
                // the trailing % makes the match a prefix; for example, alias "Navratri" matches
                // "Navratri Fund".
                string query = string.Format("select * from vw_function_receipt where funcname like '{0}%' order by id", (_alias ?? "").Replace("'", "''"));
                HttpClient client = new HttpClient();
                // A non-success status throws here and goes to the alert; the later requests do
                // not check the status.
                string Result = await (await client.GetAsync(InitData.URL + "sql?query=" + query)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                List<ClsEventsCollectionList> obj = JsonConvert.DeserializeObject<List<ClsEventsCollectionList>>(Result);
                ListViewData = new ObservableCollection<ClsEventsCollectionList>(obj);
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception excp)
            { await DisplayAlert("Error", excp.Message, "Ok"); }

            try
            {
                string query2 = string.Format("select count(*) as counts from vw_membermst where active=1");
                HttpClient client = new HttpClient();
                string Result1 = await (await client.GetAsync(InitData.URL + "sql?query=" + query2)).Content.ReadAsStringAsync();
                List<ClsPrograssBarCounts> obj1 = JsonConvert.DeserializeObject<List<ClsPrograssBarCounts>>(Result1);

                if (obj1.Count > 0)
                {
                    ClsPrograssBarCounts members = obj1.FirstOrDefault();
                    // Share of active members with a receipt, scaled to 0..1; for example, 45
                    // receipts and 180 members gives 4500 / 180 = 25, then 0.25. A zero count or a
                    // null list throws and is swallowed, which leaves the bar unchanged.
                    decimal t1 = decimal.Divide(ListViewData.Count() * 100, members.counts);
                    double t2 = (double)t1 / 100;
                    progressbar.Progress = t2;
                }
            }
            catch (Exception)
            { }

            
            try
            {
            string query1 = string.Format("select sum(amount) as NetReceipt from vw_function_receipt where funcname like '{0}%'", (_alias ?? "").Replace("'", "''"));
            HttpClient client = new HttpClient();
            string Result = await (await client.GetAsync(InitData.URL + "sql?query=" + query1)).Content.ReadAsStringAsync();
            List<ClsDharmikNetReceived> obj = JsonConvert.DeserializeObject<List<ClsDharmikNetReceived>>(Result);
            // The format gives two decimal places; for example, 1234.5 shows as "Total : 1234.50".
            // The label keeps its old text if the request fails.
            if (obj.Count > 0) { ClsDharmikNetReceived net = obj.FirstOrDefault(); TotalAmount.Text = string.Format("Total : {0:#######.#0}", net.NetReceipt); }
            }
            catch (Exception)
            { }
            overlay.IsVisible = false;
        }

        /// <summary>
        /// Loads every member row, with no active filter, into the picker list that the add flow
        /// shows.
        /// </summary>
        protected async void LoadMembers()
        {
            try
            {
                string query = "select * from vw_membermst";
                HttpClient client = new HttpClient();
                string Result = await (await client.GetAsync(InitData.URL + "sql?query=" + query)).Content.ReadAsStringAsync();
                List<ClsMemberMst> obj = JsonConvert.DeserializeObject<List<ClsMemberMst>>(Result);
                MemberMstData = new ObservableCollection<ClsMemberMst>(obj);
                ListDetail0.ItemsSource = MemberMstData;
            }
            catch (Exception excp)
            { await DisplayAlert("Error", excp.Message, "Ok"); }
        }

        /// <summary>
        /// Colours only cells whose view still has the default background, so a cell that reappears
        /// keeps its first colour, and the flag flips only when a colour is assigned.
        /// </summary>
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven == true) { viewCell.View.BackgroundColor = Color.LightGray; }
                    else { viewCell.View.BackgroundColor = Color.White; }
                    isRowEven = !isRowEven;
                }
            }
        }

        /// <summary>
        /// Filters on block number, member name or receipt number. The typed text is upper-cased
        /// but blockno is not, so "a1" matches block "A1" but not "a1". Receipt numbers compare as
        /// plain text. Nothing changes while no data has loaded.
        /// </summary>
        private void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                this.ListDetail.ItemsSource = this.ListViewData;
            }
            else if (this.ListViewData != null)
            {
                IEnumerable<ClsEventsCollectionList> advsearch2 = from x in this.ListViewData
                                                               where x.blockno.Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()) || x.recno.ToString().Contains(e.NewTextValue)
                                                               select x;
                this.ListDetail.ItemsSource = advsearch2;
            }
        }
        /// <summary>
        /// Same filter over the member picker, without the receipt number.
        /// </summary>
        private void SearchinListView0_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                this.ListDetail0.ItemsSource = this.MemberMstData;
            }
            else if (this.MemberMstData != null)
            {
                IEnumerable<ClsMemberMst> advsearch2 = from x in this.MemberMstData
                                                               where x.blockno.Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper())
                                                               select x;
                this.ListDetail0.ItemsSource = advsearch2;
            }
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null) return;
            ViewCell vc = (ViewCell)sender;
            var receipt = vc.BindingContext as ClsEventsCollectionList;
            // Cells are reused for other rows, so old actions are cleared before the menu item is
            // added, which stops them from piling up.
            vc.ContextActions.Clear();

            // Only receipt rows get the "Row Detail" action, and the row object rides along as the
            // command parameter.
            if (receipt != null)
            {
                var menuItem = new MenuItem();
                menuItem.Clicked += MenuItem_RowList_Clicked;

                menuItem.Text = "Row Detail";
                menuItem.IsDestructive = true;
                menuItem.CommandParameter = vc.BindingContext;
                vc.ContextActions.Add(menuItem);
            }
        }

        void MenuItem_RowList_Clicked(object sender, EventArgs e)
        {
            ClsEventsCollectionList rs = (ClsEventsCollectionList)((MenuItem)sender).CommandParameter;
            // Blanked before navigating; _Appring puts the title back when this page shows again.
            Title = "";
            Navigation.PushAsync(new FestivalRowDetails(rs.rowno, _alias));
        }

        /// <summary>
        /// Starts a new receipt: the record and member ids go to 0 and the fields are cleared
        /// before the first panel opens. From there the user picks a member
        /// (ListDetail0_ItemSelected) or "Others" (Btn_Others_Clicked).
        /// </summary>
        private void ActionAddButton_Clicked(object sender, EventArgs e)
        {
            rID = 0;
            mID = 0;
            this.Amount.Text = "";
            this.txtMobile.Text = ""; 
            this.txtPersons_fast.Text = "";
            this.txtRecNo.Text = "";
            BtnDelete.IsVisible = false;
            this.txtRecdFrom.Text = "";
            AddEdit_Data.IsVisible = true;
        }
        /// <summary>
        /// Saves from the member panel. A non-empty amount is the only check, and the amount text
        /// is posted exactly as typed.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            Exception excp = null;
            BtnSave.IsEnabled = false;
            if (!string.IsNullOrEmpty(this.Amount.Text))
            {
                overlay.IsVisible = true;

                // Updates the member's contact number first, but only when a number is entered and
                // differs from the loaded one. A failure here is shown and the receipt save still
                // goes ahead.
                if (!string.IsNullOrEmpty(this.txtMobile.Text) && _contactno != this.txtMobile.Text)
                {
                    int hasExcp = 0;
                    try
                    {
                        string UpdateQuery = "update membermst set contactno='" + txtMobile.Text.Replace("'", "''") + "' where memberid=" + mID.ToString();
                        HttpClient client = new HttpClient();
                        await client.GetAsync(InitData.URL + "sql?query=" + UpdateQuery);
                    }
                    catch (Exception excpContact)
                    {
                        excp = excpContact;
                        hasExcp = 1;
                    }
                    if (hasExcp == 1) { await DisplayAlert("Error", excp.Message, "Ok"); }
                    // Resets the captured exception so the receipt save below reports only its own
                    // failure.
                    excp = null;
                }
                int hasExcpp = 0;
                try
                {
                    var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("id", rID.ToString()),
                        new KeyValuePair<string, string>("fundfor", _FundsFor.ToString()),
                        new KeyValuePair<string, string>("memberid", mID.ToString()),
                        new KeyValuePair<string, string>("amount", Amount.Text),
                        new KeyValuePair<string, string>("recno", txtRecNo.Text),
                        new KeyValuePair<string, string>("persons", txtPersons.Text),
                        new KeyValuePair<string, string>("persons_fast", txtPersons_fast.Text),
                        new KeyValuePair<string, string>("recdby", InitData.LoginID.ToString()),
                        new KeyValuePair<string, string>("recdfrom", this.txtRecdFrom.Text)
                    });
                    HttpClient httpClient = new HttpClient();
                    var httpResponse = await httpClient.PostAsync(InitData.URL + "EventFunds", content);
                    // A non-success status throws, so the panel stays open and the error text is
                    // shown instead of the server reply.
                    httpResponse.EnsureSuccessStatusCode();
                    string Result1 = await httpResponse.Content.ReadAsStringAsync();
                    AddEdit_Data2.IsVisible = false;
                    await DisplayAlert("Message", Result1, "Ok");
                    // Reload starts without being awaited, so the overlay may hide before the list
                    // refreshes.
                    LoadData();
                }
                catch (Exception excp2)
                {
                    excp = excp2;
                    hasExcpp = 1;
                }
                if (hasExcpp == 1) { await DisplayAlert("Error", excp.Message, "Ok"); }
                overlay.IsVisible = false;
            }
            else
            {
                await DisplayAlert("Error", "Wrong Amount", "Ok");
            }
            // Re-enabled on every path, including validation and request failures.
            BtnSave.IsEnabled = true;
        }
        /// <summary>
        /// Saves from the other-payer panel, sending the current mID. Both amount and payer name
        /// are required, and "Wrong Amount" is shown when either is missing.
        /// </summary>
        private async void BtnSave3_Clicked(object sender, EventArgs e)
        {
            BtnSave3.IsEnabled = false;
            if (!string.IsNullOrEmpty(this.Amount3.Text) && !string.IsNullOrEmpty(this.txtRecdFrom.Text))
            {
                overlay.IsVisible = true;

                try
                {
                    var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("id", rID.ToString()),
                        new KeyValuePair<string, string>("fundfor", _FundsFor.ToString()),
                        new KeyValuePair<string, string>("memberid", mID.ToString()),
                        new KeyValuePair<string, string>("amount", this.Amount3.Text),
                        new KeyValuePair<string, string>("recno", this.txtRecNo3.Text),
                        new KeyValuePair<string, string>("persons", this.txtPersons3.Text),
                        new KeyValuePair<string, string>("persons_fast", this.txtPersons_fast3.Text),
                        new KeyValuePair<string, string>("recdby", InitData.LoginID.ToString()),
                        new KeyValuePair<string, string>("recdfrom", this.txtRecdFrom.Text)
                    });
                    HttpClient httpClient = new HttpClient();
                    var httpResponse = await httpClient.PostAsync(InitData.URL + "EventFunds", content);
                    httpResponse.EnsureSuccessStatusCode();
                    string Result1 = await httpResponse.Content.ReadAsStringAsync();
                    AddEdit_Data3.IsVisible = false;
                    await DisplayAlert("Message", Result1, "Ok");
                    LoadData();
                }
                catch (Exception excp)
                {
                    await DisplayAlert("Error", excp.Message, "Ok");
                }
                overlay.IsVisible = false;
            }
            else
            {
                await DisplayAlert("Error", "Wrong Amount", "Ok");
            }
            BtnSave3.IsEnabled = true;
        }
        /// <summary>
        /// Posts the delete with id and fundfor in the query string and no body. The status is not
        /// checked, so any reply text is shown as the message.
        /// </summary>
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            this.BtnDelete.IsEnabled = false;
            overlay.IsVisible = true;
            try
            {
                HttpClient httpClient = new HttpClient();
                var httpResponse = await httpClient.PostAsync(InitData.URL + "EventFunds/Delete?id=" + rID.ToString() + "&fundfor=" + _FundsFor.ToString(), null);
                string Result1 = await httpResponse.Content.ReadAsStringAsync();
                LoadData();
                await DisplayAlert("Message", Result1, "Ok");
            }
            catch (Exception excp)
            {
                await DisplayAlert("Error", excp.Message, "Ok");
            }
            // Both edit panels close whether or not the delete succeeded.
            AddEdit_Data2.IsVisible = false;
            AddEdit_Data3.IsVisible = false;
            overlay.IsVisible = false;
            this.BtnDelete.IsEnabled = true;
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data2.IsVisible = false;
            AddEdit_Data3.IsVisible = false;
        }

        /// <summary>
        /// Picks a member for a new receipt: it sets mID, swaps the chooser panel for the member
        /// panel and fills the name, mobile and persons. rID keeps whatever it holds, which is 0
        /// after the add button.
        /// </summary>
        private void ListDetail0_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsMemberMst rs = (ClsMemberMst)e.SelectedItem;
                mID = (int)rs.memberid;
                AddEdit_Data.IsVisible = false;
                AddEdit_Data2.IsVisible = true;
                lblMemberName.Text = string.Format("( {0} ) : {1}", rs.blockno, rs.membername);
                this.txtMobile.Text = rs.contactno;
                this.txtPersons.Text = rs.persons.ToString();
                _contactno = this.txtMobile.Text;
                // For user types other than 0, the mobile field can be edited only when the member
                // has no number stored; for type 0 its enabled state is left as is.
                if (string.IsNullOrEmpty(this.txtMobile.Text))
                {
                    if (InitData.UserType != 0)
                    {
                        txtMobile.IsEnabled = true;
                    }
                }
                else
                {
                    if (InitData.UserType != 0)
                    {
                        txtMobile.IsEnabled = false;
                    }
                }
            }
            this.ListDetail0.SelectedItem = null;
        }

        private void BtnSummary_Clicked(object sender, EventArgs e)
        {
            Title = "";
            // Opens the summary for the same alias, with the title blanked as for row details.
            Navigation.PushAsync(new FestivalSummary(_alias));
        }

        /// <summary>
        /// Switches from the chooser to the other-payer panel, keeping the ids that the add button
        /// reset.
        /// </summary>
        private void Btn_Others_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
            AddEdit_Data3.IsVisible = true;
        }
    }
}
