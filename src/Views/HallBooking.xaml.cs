/*
 * Drives a hall booking page: it lists upcoming bookings, lets users block the hall for a date
 * range, and lets user types 0 or 3 confirm blocked bookings and view confirmed ones. Most server
 * calls post SQL text in a form field named "sql" to InitData.URL plus "sql", then deserialize the
 * JSON reply into model lists bound to list views. Saving instead posts an "action" form to the
 * base URL. The fields mID and _MemberID carry the tapped booking id and the member a new block is
 * for, passing them from the selection handlers to the delete, confirm and save methods. After a
 * delete or confirm, LoadData runs again to refetch the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HallBooking : ContentPage
    {
        /// <summary>
        /// Backing collection for ListDetail; each LoadData call replaces it with a new collection
        /// rather than editing it in place.
        /// </summary>
        ObservableCollection<ClsHallBooking> ListViewData;
        /// <summary>
        /// Full member list for user types 0 and 3; the search filters it without refetching, so it
        /// stays null for other users and until LoadMembers finishes.
        /// </summary>
        ObservableCollection<ClsMemberMst> MemberMstData;


        /// <summary>
        /// Id of the booking last tapped in ListDetail; delete and confirm build their WHERE clause
        /// from it, so it must be set before they run.
        /// </summary>
        int mID;
        /// <summary>
        /// Member the new block is for: the logged-in user by default, or the member picked from
        /// ListMemberMST by user types 0 and 3.
        /// </summary>
        int _MemberID;
        /// <summary>
        /// Stripe flag flipped by Cell_Appearing; it is never reset on reload, so the first row's
        /// color depends on how many cells appeared before.
        /// </summary>
        bool isRowEven;

        public HallBooking()
        {
            InitializeComponent();
            BindingContext = this;
            // LoadData and LoadPickerData are async void and are not awaited, so the page appears
            // before the list and the event picker are filled.
            LoadData();
            LoadPickerData();

            if (Device.RuntimePlatform == Device.Android)
            {
                SearchMembers.HeightRequest = 40;

            }

            // The add button shows for user types 0 and 3, or when LoginID equals mLoginID.
            if (InitData.UserType == 0 || InitData.UserType == 3 || InitData.LoginID == InitData.mLoginID)
            {
                FloatingActionButton.IsVisible = true;
            }

            // Only user types that can book for others need the member list used by the selection
            // panel.
            if (InitData.UserType == 0 || InitData.UserType == 3)
            {
                LoadMembers();

            }
        }

        // Action Listview ItemSelected
        #region "Listview ItemSelected"


        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsHallBooking sm = (ClsHallBooking)e.SelectedItem;
                mID = sm.ID;
                // A Blocked row belonging to mLoginID asks to delete it, a Blocked row of another
                // member lets user types 0 and 3 confirm it, and a Confirm row opens the read-only
                // details panel for those user types; any other case does nothing.
                if (sm.BookingStatus == "Blocked")
                {
                    if (sm.MemberID == InitData.mLoginID)
                    {
                        DeleteBlockRecord();
                    }


                    else if (InitData.UserType == 0 || InitData.UserType == 3)
                    {

                        ConfirmBlockRecord(sm.BlockNo, sm.MemberName);

                    }


                }
                else if (sm.BookingStatus == "Confirm")
                {

                    if (InitData.UserType == 0 || InitData.UserType == 3)
                    {

                        ViewBlockNo.Text = sm.BlockNo;
                        ViewEvents.Text = sm.Event;
                        ViewpicFrom.Text = sm.EventStart.ToString("dd-MMM-yyyy");
                        ViewpicTO.Text = sm.EventEnd.ToString("dd-MMM-yyyy");
                        ViewMemberName.Text = sm.MemberName;
                        ViewContactNo.Text = sm.contactno;
                        ViewConfirmBy.Text = sm.confirmby_name;
                        ViewConfirmDate.Text = sm.confirmationdt.ToString("dd-MMM-yyyy");

                        // Clearing first keeps repeated taps on different rows from stacking
                        // several recognizers on the label, each dialing an earlier row's number.
                        ViewContactNo.GestureRecognizers.Clear();
                        ViewContactNo.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() =>
                            {
                                // OpenAsync is not awaited, so the result of launching the dialer
                                // is ignored.
                                Launcher.OpenAsync(new Uri("tel:" + sm.contactno));

                            })
                        });


                        View_Data.IsVisible = true;

                    }
                }


                // Clearing the selection lets the same row be tapped again; this raises
                // ItemSelected with null, which the check at the top ignores.
                ListDetail.SelectedItem = null;
            }
        }

        private async void DeleteBlockRecord()
        {

            var answer = await DisplayAlert("Delete", "Are You Sure ?", "Yes", "No");

            if (answer)
            {
                overlay.IsVisible = true;
                try
                {
                    var sql = "delete from hallbooking where id=" + mID.ToString();


                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("sql", sql)
                    });
                    var client = new System.Net.Http.HttpClient();
                    var response = await client.PostAsync(InitData.URL + "sql", content);
                    // A non-success status throws into the catch and shows its message; the list
                    // is reloaded either way.
                    response.EnsureSuccessStatusCode();
                    var responseString = await response.Content.ReadAsStringAsync();


                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }

                // LoadData is not awaited, so the overlay is hidden before the refreshed list
                // arrives.
                LoadData();
                overlay.IsVisible = false;
            }

        }

        private async void ConfirmBlockRecord(string BlockNo, string MemberName)
        {

            var answer = await DisplayAlert("Booking Confirmation", "\nBlock No. " + BlockNo + "\n" +
                "Name : " + MemberName + " \n"
                + "\n" + "Are You Sure you want to Confirm this ?", "Yes", "No");

            if (answer)
            {
                overlay.IsVisible = true;
                try
                {
                    // Records the logged-in user as confirmer and the server's getdate() as the
                    // confirmation date for the row in mID.
                    var sql = "Update hallbooking set confirmby=" + InitData.LoginID.ToString()
                                + ", confirmationdt=getdate() where id=" + mID.ToString();


                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("sql", sql)
                    });
                    var client = new System.Net.Http.HttpClient();
                    var response = await client.PostAsync(InitData.URL + "sql", content);
                    response.EnsureSuccessStatusCode();
                    var responseString = await response.Content.ReadAsStringAsync();


                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }

                LoadData();
                overlay.IsVisible = false;

            }

        }

        #endregion

        // Action Listview IsRefreshing
        #region "ListView Refreshing"
        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData is async void and not awaited, so IsBusy is reset as soon as the request
            // starts, not when the data arrives.
            this.IsBusy = true;

            LoadData();
            this.IsBusy = false;
        }

        #endregion

        // Action Load Data
        #region "Load Data"

        protected async void LoadData()
        {
            try
            {
                // Fetches only bookings starting from now onward, ordered by start date; EventDays
                // counts both ends, so a booking from the 3rd to the 5th gives datediff 2 plus 1,
                // which is 3 days.
                var sql = "select *, (datediff(day,eventstart,eventend)+1) as EventDays from vw_HallBooking where eventstart>=getdate() order by eventstart";


                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("sql", sql)
                });
                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                // Unlike delete and confirm, this does not check the status code; an error body
                // goes to the deserializer, and any exception it raises is shown in the alert.
                var responseString = await response.Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsHallBooking>>(responseString);
                // If the reply is JSON null, rows is null, and the collection constructor throws
                // an ArgumentNullException, which the catch reports.
                ListViewData = new ObservableCollection<ClsHallBooking>(rows);
                ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }


        }

        protected async void LoadMembers()
        {
            try
            {
                var sql = "select * from vw_membermst";


                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("sql", sql)
                });
                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                var responseString = await response.Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsMemberMst>>(responseString);
                MemberMstData = new ObservableCollection<ClsMemberMst>(rows);

                ListMemberMST.ItemsSource = MemberMstData;


            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        #endregion

        // Action Search
        #region "Search"

        private void SearchMembers_TextChanged(object sender, TextChangedEventArgs e)
        {

            // An empty or cleared search box restores the full member list.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                this.ListMemberMST.ItemsSource = MemberMstData;
            }
            else
            {
                // The block number is matched case-sensitively against the uppercased query, so
                // query "a1" finds only block numbers containing "A1". Member names are compared
                // with both sides uppercased.
                var list = MemberMstData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper())
                    || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()));
                this.ListMemberMST.ItemsSource = list;  //Update
            }

        }


        private void ListMemberMST_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsMemberMst sm = (ClsMemberMst)e.SelectedItem;
                // Picking a member moves from the member panel to the booking form, which shows
                // that member's block and name.
                _MemberID = (int)sm.memberid;

                MembersSelection.IsVisible = false;
                AddEdit_Data.IsVisible = true;

                lblMemberName.Text = "( " + sm.blockno + " ) : " + sm.membername;

            }
            // Clearing the selection sits outside the null check; the resulting null event passes
            // through harmlessly.
            ListMemberMST.SelectedItem = null;
        }


        #endregion

        // Picker Data
        #region "Load Data"

        private async void LoadPickerData()
        {
            // The overlay covers the page while events load. It is hidden afterwards in every
            // case, because the empty catch swallows any failure.
            overlay.IsVisible = true;
            try
            {
                var sql = "select * from vw_list_events";
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("sql", sql)
                });
                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                var responseString = await response.Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsEvents>>(responseString);
                ObservableCollection<ClsEvents> dataList = new ObservableCollection<ClsEvents>(rows);

                // With no events returned, the picker is left untouched and keeps any earlier
                // items.
                if (dataList.Count > 0)
                {
                    picEvents.ItemsSource = dataList;
                }
            }
            catch (Exception)
            {

            }
            overlay.IsVisible = false;

        }
        #endregion

        /// <summary>
        /// Each view is striped once: a view whose background is no longer Default is skipped, so a
        /// cell shown again keeps its first color.
        /// </summary>
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            if (cell.View != null)
            {
                if (cell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        cell.View.BackgroundColor = Color.LightGray;
                    else
                        cell.View.BackgroundColor = Color.White;
                    isRowEven = !isRowEven;
                }
            }
        }

        // Action Save Records
        #region "Save Data"


        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            SaveData();
        }

        private async void SaveData()
        {
            //Check hall availability
            bool available = false;
            overlay.IsVisible = true;

            try
            {
                // Asks the stored procedure about the picked start and end dates, passed as
                // dd-MMM-yyyy strings.
                var sql = "sp_chkhallavailability '" + picFrom.Date.ToString("dd-MMM-yyyy") +
                    "','" + picTO.Date.ToString("dd-MMM-yyyy") + "'";

                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("sql", sql)
                });
                var client = new System.Net.Http.HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                var responseString = await response.Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsAvailability>>(responseString);
                ObservableCollection<ClsAvailability> dataList = new ObservableCollection<ClsAvailability>(rows);

                if (dataList.Count > 0)
                {
                    var availability = dataList.FirstOrDefault();
                    // Only the first row's Counts decides: 0 or less means the hall is free. No
                    // rows, or any failure in the check, leaves available false.
                    if (availability.Counts <= 0)
                    {
                        available = true;
                    }
                }

            }
            catch (Exception)
            {

            }

            overlay.IsVisible = false;
            // Stops before the booking post when the range is taken or the check failed.
            if (!available)
            {
                await DisplayAlert("Error", "Hall not Availble", "Ok");
                return;
            }
            overlay.IsVisible = true;
            try
            {
                //action code
                var keyValues = new Dictionary<string, string>
                {
                    { "action", "blockhallbooking" },
                    { "memberid", _MemberID.ToString() },
                    { "eventstart", picFrom.Date.ToString("dd-MMM-yyyy") },
                    { "eventend", picTO.Date.ToString("dd-MMM-yyyy") },
                    { "event", picEvents.Items[picEvents.SelectedIndex] },
                    { "bookedby", InitData.LoginID.ToString() },
                };
                // The form above reads the event as picEvents.Items[SelectedIndex], which throws
                // when no event is selected; the catch then reports it.
                var formContent = new FormUrlEncodedContent(keyValues);
                var client = new System.Net.Http.HttpClient();
                // This post goes to the base URL, not the "sql" endpoint, and carries an action
                // name for the server to act on.
                var response = await client.PostAsync(InitData.URL, formContent);
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // Resetting available suppresses the success message below.
                available = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }

            overlay.IsVisible = false;

            if (available)
            {
                // The booking list is not reloaded after a successful save.
                AddEdit_Data.IsVisible = false;
                await DisplayAlert("", "Hall Block Successfully", "Ok");
            }

        }


        #endregion

        private void BtnClose_Clicked(object sender, EventArgs e)
        {

            AddEdit_Data.IsVisible = false;
        }

        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            lblMemberName.Text = "";
            mID = 0;
            // Defaults the booking to the logged-in user; user types 0 and 3 replace it by picking
            // a member first.
            _MemberID = InitData.LoginID;
            picEvents.SelectedIndex = 0;
            SW_Agree.IsToggled = false;
            // Bookings can start tomorrow at the earliest and up to 18 months ahead;
            // picFrom_DateSelected bounds the end date.
            picFrom.MinimumDate = DateTime.Now.AddDays(1);
            picTO.MinimumDate = DateTime.Now.AddDays(1);
            picFrom.Date = DateTime.Now.AddDays(1);
            picTO.Date = DateTime.Now.AddDays(1);
            picFrom.MaximumDate = DateTime.Now.AddMonths(18);

            // Save stays disabled until the agreement switch is turned on.
            BtnSave.IsEnabled = SW_Agree.IsToggled;

            // User types 0 and 3 see the member picker first, and ListMemberMST_ItemSelected then
            // opens the form; other users go straight to the form.
            if (InitData.UserType == 0 || InitData.UserType == 3)
            {
                MembersSelection.IsVisible = true;
            }
            else
            {
                AddEdit_Data.IsVisible = true;
            }
        }

        private void SW_Agree_Toggled(object sender, ToggledEventArgs e)
        {
            BtnSave.IsEnabled = SW_Agree.IsToggled;
        }

        private void picFrom_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Limits the end picker to a range from the start date to five days after it, so a
            // start on the 10th allows ends from the 10th to the 15th; each change of start resets
            // the end to the start date.
            picTO.MinimumDate = picFrom.MinimumDate;
            picTO.MaximumDate = picFrom.Date.AddDays(5);

            picTO.Date = picFrom.Date;
            picTO.MinimumDate = picFrom.Date;
        }

        private void BtnViewClose_Clicked(object sender, EventArgs e)
        {

            // Hides the read-only details panel opened for confirmed bookings.
            View_Data.IsVisible = false;

        }
    }
}
