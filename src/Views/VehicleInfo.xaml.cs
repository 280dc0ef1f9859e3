/*
 * Lists vehicle owners fetched from the server and lets the user filter them. Selecting an owner
 * opens a panel with that member's vehicles, loaded by member id. The selection stores the member
 * id in mID, which both the vehicle reload and the add/update post rely on, so an owner must be
 * chosen before the add form is saved. The add form is checked on the client, posted as form data,
 * and on success it closes and the vehicle list reloads. Picker lists for vehicle type and company
 * load once when the page is built, and tapping a vehicle opens a trip entry page only for users
 * with add/edit rights.
 */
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
    public partial class VehicleInfo : ContentPage
    {
        /// <summary>
        /// Full owner list from the last load. The search filter always works from this copy, so
        /// clearing the search brings back every owner.
        /// </summary>
        ObservableCollection<ClsVehicleOwner> MemberMstData;
        /// <summary>
        /// Vehicles of the currently selected member, replaced on each reload.
        /// </summary>
        ObservableCollection<ClsVehicleList> ListMemberVehicleData;
        /// <summary>
        /// Member id of the last selected owner. It is posted as memberid and used to reload the
        /// vehicles after a save.
        /// </summary>
        int mID = 0;
        /// <summary>
        /// Posted as vehicleid. The add button sets it to 0 before opening the form.
        /// </summary>
        int mvID = 0;
        /// <summary>
        /// Striping flag shared by every row the page paints. It flips each time a row that has no
        /// colour yet appears.
        /// </summary>
        bool isRowEven;
        bool AddEditFunction = false;
        public VehicleInfo()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
                SearchinListView0.HeightRequest = 40;

            // Subscribe to page appearing event
            Appearing += _Appring;

            // User types 0, 8 and 10 get add/edit rights: the add button is shown and tapping a
            // vehicle opens trip entry. For other users both stay off.
            if (InitData.UserType == 0 || InitData.UserType == 8 || InitData.UserType == 10)
            {
                AddEditFunction = true;
            }
            // Set the initial visibility of the add button
            ActionAddButton.IsVisible = AddEditFunction;

            //----------------------------------------------
            // Setup screen action
            //----------------------------------------------
            LoadMemberMst();
            LoadPickerData();
        }
        /// <summary>
        /// Runs each time the page is shown, including when returning from a pushed page. It clears
        /// the search, hides the vehicle panel and its list, and reloads the owners.
        /// </summary>
        private void _Appring(object sender, EventArgs e)
        {
            SearchinListView0.Text = "";
            Vehicle_View.IsVisible = false;

            LoadMemberMst();
            ListMemberVehicle.ItemsSource = null;
        }
        //*******************************************************
        //VEHICLE VIEW
        //*******************************************************
        //Set row background color
        private void Cell_Appearing(object sender, EventArgs e)
        {

            var cell = (ViewCell)sender;
            // Only rows still at the default colour are painted. A row that appears again keeps
            // its colour and does not flip the flag, so the stripes follow the order in which rows
            // first appear.
            if (cell.View != null && cell.View.BackgroundColor == Color.Default)
            {
                cell.View.BackgroundColor = isRowEven ? Color.LightGray : Color.White;
                isRowEven = !isRowEven;
            }
        }
        private void ActionAddButton_Clicked(object sender, EventArgs e)
        {
            // Clears the form for a new entry. The owner in mID stays the one last selected.
            mvID = 0;
            Name.Text = "";
            Number.Text = "";
            AddEdit_Vehicle.IsVisible = true;
        }
        //*******************************************************
        //MEMBER VEHICLE MST
        //*******************************************************
        private void ListVehicleOwner_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsVehicleOwner item = (ClsVehicleOwner)e.SelectedItem;
                Vehicle_View.IsVisible = true;
                // The header shows the block number in brackets, followed by the member name.
                lblMemberName.Text = @"( " + item.blockno + " ) " + item.membername;
                mID = (int)item.memberid;

                LoadMemberVehicle(mID);
                // Clearing the selection lets the same owner be tapped again. The event this
                // raises carries a null item, which the check above ignores.
                ListVehicleOwner.SelectedItem = null;
            }
        }
        //-------------------------------------------------------
        //Load Member Vehicle Mst
        //-------------------------------------------------------
        protected async void LoadMemberMst()
        {
            //Activity on
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "sql?query=GetVehicleOwner");
                var response = await client.GetAsync(uri);
                string responseString = await response.Content.ReadAsStringAsync();
                // The whole JSON array is read into owner records and wrapped in a new collection,
                // replacing any earlier list.
                List<ClsVehicleOwner> getMemberData = JsonConvert.DeserializeObject<List<ClsVehicleOwner>>(responseString);
                MemberMstData = new ObservableCollection<ClsVehicleOwner>(getMemberData);
                if (MemberMstData.Count > 0)
                {
                    ListVehicleOwner.ItemsSource = MemberMstData;
                }
                else
                {
                    // An empty result sets no source, which leaves the owner list blank.
                    ListVehicleOwner.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                // Any network or JSON failure ends here, and the overlay is still hidden
                // afterwards.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            //Hide view
            overlay.IsVisible = false;
        }
        //Filter
        private void SearchinListView0_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListVehicleOwner.ItemsSource = MemberMstData;
            }
            else if (MemberMstData != null)
            {
                // The search text is upper-cased for both fields, but only the member name is
                // upper-cased before comparing, so block numbers are matched as stored. For
                // example, typing "ram" keeps a member named "Ram Kumar".
                var list = MemberMstData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper()) || (x.membername).ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListVehicleOwner.ItemsSource = list;
            }
        }
        //*******************************************************
        //ADD / UPDATE
        //*******************************************************
        private void BtnSave_Vehicle_Clicked(object sender, EventArgs e)
        {
            bool isError = false;
            bool isNumberError = false;
            bool isNameError = false;

            // The vehicle number needs at least 8 characters and the name at least 3, and null
            // text counts as too short. For example, number "MH12AB12" (8) passes while name "AB"
            // (2) fails.
            if (Number.Text == null)
            {
                isError = true;
                isNumberError = true;
            }
            else
            {
                if (Number.Text.Length < 8)
                {
                    isError = true;
                    isNumberError = true;
                }
            }

            if (Name.Text == null)
            {
                isError = true;
                isNameError = true;
            }
            else
            {
                if (Name.Text.Length < 3)
                {
                    isError = true;
                    isNameError = true;
                }
            }

            if (!isError)
            {
                AddUpdateData();
            }
            else
            {
                // Fields that fail turn red with white text, and Number_TextChanged and
                // Name_TextChanged restore the colours on the next edit. When both fail, Name is
                // focused last and so keeps the focus.
                if (isNumberError)
                {
                    Number.BackgroundColor = Color.Red;
                    Number.TextColor = Color.White;
                    Number.Focus();
                }
                if (isNameError)
                {
                    Name.BackgroundColor = Color.Red;
                    Name.TextColor = Color.White;
                    Name.Focus();
                }
            }
        }
        //-------------------------------------------------------
        //POST Async
        //-------------------------------------------------------
        protected async void AddUpdateData()
        {
            string responseString;
            try
            {
                overlay.IsVisible = true;
                // Form fields sent to the vehicle endpoint. The action key names the operation,
                // and updateby carries the logged-in user's id.
                var postData = new List<KeyValuePair<string, string>>();

                //Build dataset
                postData.Add(new KeyValuePair<string, string>("action", "addupdatevehicle"));
                postData.Add(new KeyValuePair<string, string>("memberid", mID.ToString()));
                postData.Add(new KeyValuePair<string, string>("vehicleid", mvID.ToString()));

                postData.Add(new KeyValuePair<string, string>("vehiclename", Name.Text));
                postData.Add(new KeyValuePair<string, string>("vehicleno", Number.Text));
                // Picker texts are read by selected index. A picker with nothing chosen has index
                // -1, so this throws and the catch shows the error.
                postData.Add(new KeyValuePair<string, string>("vehicletype", picType.Items[picType.SelectedIndex]));
                postData.Add(new KeyValuePair<string, string>("company", picCompany.Items[picCompany.SelectedIndex]));
                postData.Add(new KeyValuePair<string, string>("updateby", InitData.LoginID.ToString()));

                //Post Data
                var postContent = new FormUrlEncodedContent(postData);
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "vehicle");
                var response = await client.PostAsync(uri, postContent);
                // A non-success status throws here, so the form stays open and the error is shown
                // instead of a refresh.
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();

                //De-activity on
                overlay.IsVisible = false;
                AddEdit_Vehicle.IsVisible = false;

                // Reloads the same member's vehicles so the saved entry appears.
                LoadMemberVehicle(mID);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        //*******************************************************
        //CLOSE
        //*******************************************************
        private void BtnClose_Vehicle_Clicked(object sender, EventArgs e)
        {
            AddEdit_Vehicle.IsVisible = false;
        }
        //-------------------------------------------------------
        //Load Member Vehicle Mst
        //-------------------------------------------------------
        protected async void LoadMemberVehicle(int memberid)
        {
            //Activity on
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                // The member id follows a space; for example, member 12 gives the query
                // "GetSearchVehicle 12".
                var uri = new Uri(InitData.URL + "sql?query=GetSearchVehicle " + memberid.ToString());
                var response = await client.GetAsync(uri);
                string responseString = await response.Content.ReadAsStringAsync();
                List<ClsVehicleList> vehicles = JsonConvert.DeserializeObject<List<ClsVehicleList>>(responseString);
                ListMemberVehicleData = new ObservableCollection<ClsVehicleList>(vehicles);
                if (ListMemberVehicleData.Count > 0)
                {
                    ListMemberVehicle.ItemsSource = ListMemberVehicleData;
                }
                else
                {
                    // No vehicles leaves the list empty rather than showing the previous member's
                    // entries.
                    ListMemberVehicle.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            //Hide view
            overlay.IsVisible = false;
        }
        //*******************************************************
        //CLOSE VEHICLE TRANSACTION
        //*******************************************************
        private void BtnVehicleClose_Clicked(object sender, EventArgs e)
        {
            // Drops the vehicle list along with the panel. It is filled again when an owner is
            // selected.
            ListMemberVehicle.ItemsSource = null;
            Vehicle_View.IsVisible = false;
        }
        private async void ListMemberVehicle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Without add/edit rights a tap only clears the selection.
            if (AddEditFunction)
            {
                if (e.SelectedItem != null)
                {
                    ClsVehicleList item = (ClsVehicleList)e.SelectedItem;
                    await Navigation.PushAsync(new TripEntry(item.tracktype, (int)item.vehicleid, item.vehicleno, item.blockno, item.membername, item.move_reason));
                }
            }
            // Runs in both branches so the row can be tapped again. For users with rights it runs
            // after the pushed page is awaited.
            ListMemberVehicle.SelectedItem = null;
        }
        //*******************************************************
        private void ToolBarRefresh_Clicked(object sender, EventArgs e)
        {
            // Reloads owners only; an open vehicle panel keeps its current list.
            LoadMemberMst();
        }
        //-------------------------------------------------------
        //Load PickerData
        //-------------------------------------------------------
        private async void LoadPickerData()
        {
            //Activity on
            overlay.IsVisible = true;
            //Load vehicle types
            try
            {
                // Types and companies load in separate try blocks, so a failure in one does not
                // stop the other. Failures are dropped silently, and an empty result leaves the
                // picker's previous items in place.
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "vehicle/VehicleType");
                var response = await client.GetAsync(uri);
                string responseString = await response.Content.ReadAsStringAsync();
                List<ClsVehicleType> DataList = JsonConvert.DeserializeObject<List<ClsVehicleType>>(responseString);
                ObservableCollection<ClsVehicleType> getdata = new ObservableCollection<ClsVehicleType>(DataList);
                if (getdata.Count > 0)
                {
                    picType.ItemsSource = getdata;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "vehicle/vehiclecompany");
                var response = await client.GetAsync(uri);
                string responseString = await response.Content.ReadAsStringAsync();
                List<ClsVehicleCompany> DataList = JsonConvert.DeserializeObject<List<ClsVehicleCompany>>(responseString);
                ObservableCollection<ClsVehicleCompany> getdata = new ObservableCollection<ClsVehicleCompany>(DataList);
                if (getdata.Count > 0)
                {
                    picCompany.ItemsSource = getdata;
                }
            }
            catch (Exception)
            {
            }
            //Hide View
            overlay.IsVisible = false;
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Editing clears the red error colours set by BtnSave_Vehicle_Clicked.
            entry.BackgroundColor = Color.Transparent;
            entry.TextColor = Color.Black;
            // Setting Text here raises TextChanged again. The second pass finds the text already
            // in title case, so the loop stops.
            entry.Text = ToTitleCase(entry.Text);
        }
        private void Number_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            entry.BackgroundColor = Color.Transparent;
            entry.TextColor = Color.Black;
            // Upper-cases as the user types; for example, "mh12ab1234" becomes "MH12AB1234".
            if ((sender as Entry).Text != null)
                (sender as Entry).Text = (sender as Entry).Text.ToUpper();
        }

        public string ToTitleCase(string str)
        {
            // Null or empty text becomes "".
            if (string.IsNullOrEmpty(str))
                return "";

            // Lower-casing first matters because TextInfo.ToTitleCase leaves all-capital words as
            // they are; for example, "hONDA CITY" becomes "Honda City".
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }
    }
}
