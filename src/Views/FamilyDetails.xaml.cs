/*
 * Shows the sub-member rows of the member with ID InitData.mLoginID, and lets permitted users add,
 * edit or delete them through an overlay form (AddEdit_Data). The constructor fills four pickers
 * with distinct values from the server and loads the list. Selecting a row copies its fields into
 * the form and stores its key in mSUBID, while the add button clears the form and sets mSUBID to
 * 0. Save posts every form field, and delete sends mSUBID; both then reload the list. Whether the
 * add button, the delete button and the voter fields are visible depends on InitData.UserType and
 * on whether InitData.LoginID equals InitData.mLoginID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyDetails : ContentPage    
    {
        /// <summary>
        /// Rows bound to listDetail; LoadData replaces the whole collection each time it succeeds.
        /// </summary>
        ObservableCollection<SubMembers> ListViewData;

        /// <summary>
        /// Key of the record in the form. The add button sets it to 0, and selecting a row sets it
        /// to that row's subid. It is sent as subid on save and as tID on delete.
        /// </summary>
        int mSUBID;

        /// <summary>
        /// Shading flag shared by all cells. It flips only when a cell is coloured and is never
        /// reset, so it carries over across reloads.
        /// </summary>
        bool isRowEven;

        public FamilyDetails()
        {
            InitializeComponent();
            BindingContext = this;
            // Both loaders are async void and are not awaited. The picker requests and the list
            // request therefore overlap, and the constructor returns before either finishes.
            LoadPickerData();
            LoadData();
            // The add button appears for UserType 0, or when the logged-in ID equals the ID whose
            // rows are listed.
            if (InitData.UserType == 0 || InitData.LoginID ==  InitData.mLoginID)
            {
                FloatingActionButton.IsVisible = true;
            }
            // Voter ID and voter serial number fields are shown only for UserType 0.
            if (InitData.UserType == 0)
            {
                lblVoterID.IsVisible = true;
                VoterID.IsVisible = true;

                lblVoterSrNo.IsVisible = true;
                VoterSrno.IsVisible = true;
            }
        }


        protected async void LoadData()
        {
            try
            {
                HttpClient client = new HttpClient();

                // isnull gives a missing birthdate the server's current date and a missing
                // votersrno the value 0, so those SubMembers fields always receive a value.
                string output = await (await client.GetAsync(InitData.URL + "sql?query=select subid, sm.membername, gender, relation, occupation, bloodgroup, isnull(birthdate,getdate()) as birthdate, isnull(votersrno,0) as votersrno, voterid from submember sm inner join membermst mm on mm.memberid=sm.memberid and mm.memberid=" + InitData.mLoginID.ToString())).Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<SubMembers>>(output);

                ListViewData = new ObservableCollection<SubMembers>(rows);

                listDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex)
            {
                // Any failure, whether from the request or from deserialising, shows its message
                // and leaves the previous list in place.
                await DisplayAlert("Error", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Loads relation, occupation, blood group and gender in turn, one request each. Each has
        /// its own empty catch, so a failure leaves only that picker unchanged and the later
        /// requests still run.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;

            try
            {
                HttpClient client = new HttpClient();

                string output = await (await client.GetAsync(InitData.URL + "sql?query=select distinct relation from submember order by relation")).Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsRelation>>(output);

                ObservableCollection<ClsRelation> items = new ObservableCollection<ClsRelation>(rows);

                // An empty result keeps the picker's current items instead of clearing them.
                if (items.Count > 0)
                {
                    picRelation.ItemsSource = items;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                HttpClient client = new HttpClient();

                string output = await (await client.GetAsync(InitData.URL + "sql?query=select distinct occupation from submember order by occupation")).Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsOccupation>>(output);

                ObservableCollection<ClsOccupation> items = new ObservableCollection<ClsOccupation>(rows);

                if (items.Count > 0)
                {
                    picOccupation.ItemsSource = items;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                HttpClient client = new HttpClient();

                string output = await (await client.GetAsync(InitData.URL + "sql?query=select distinct bloodgroup from submember order by bloodgroup")).Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsBloodGroup>>(output);

                ObservableCollection<ClsBloodGroup> items = new ObservableCollection<ClsBloodGroup>(rows);

                if (items.Count > 0)
                {
                    picBloodGroup.ItemsSource = items;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                HttpClient client = new HttpClient();

                string output = await (await client.GetAsync(InitData.URL + "sql?query=select distinct gender from submember order by gender")).Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsGender>>(output);

                ObservableCollection<ClsGender> items = new ObservableCollection<ClsGender>(rows);

                if (items.Count > 0)
                {
                    picGender.ItemsSource = items;
                }
            }
            catch (Exception)
            {
            }
            // Reached whatever the four requests did, because their failures are swallowed.
            overlay.IsVisible = false;

        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            // Only views still at the default colour are painted. A cell that appears again keeps
            // its first colour and does not flip the flag a second time.
            if (cell.View != null && cell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                    cell.View.BackgroundColor = Color.LightGray;
                else
                    cell.View.BackgroundColor = Color.White;
                isRowEven = !isRowEven;
            }

        }

        private void ActionAddButton_Clicked(object sender, EventArgs e)
        {
            MemberName.Text = "";
            // Relation and gender start at their first item. Occupation and blood group start at
            // the item "None", and if it is absent IndexOf yields -1, which leaves no selection.
            picRelation.SelectedIndex = 0;
            picOccupation.SelectedIndex = picOccupation.Items.IndexOf("None");
            picBloodGroup.SelectedIndex = picBloodGroup.Items.IndexOf("None");
            picDOB.Date = DateTime.Today;
            picGender.SelectedIndex = 0;

            mSUBID = 0;
            VoterSrno.Text = "0";
            VoterID.Text = "";

            // A new record has nothing to delete yet.
            BtnDelete.IsVisible = false;

            AddEdit_Data.IsVisible = true;
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool isError = false;

            // The name must be at least 5 characters long. For example, "Abcd" has length 4, so it
            // is highlighted red and focused instead of being saved.
            if (MemberName.Text == null)
            {
                isError = true;
            }
            else if (MemberName.Text.Length < 5)
            {
                isError = true;
            }

            if (!isError)
            {
                AddUpdateData();
            }
            else
            {
                MemberName.BackgroundColor = Color.Red;
                MemberName.TextColor = Color.White;
                MemberName.Focus();
            }
        }

        /// <summary>
        /// Any edit clears the error highlight. Writing the title-cased text back raises this
        /// handler again, and the second pass gives the same string.
        /// </summary>
        private void MemberName_TextChanged(object sender, TextChangedEventArgs e)
        {
            MemberName.BackgroundColor = Color.Transparent;
            MemberName.TextColor = Color.Black;

            MemberName.Text = ToTitleCase(MemberName.Text);
        }

        protected async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;

                // Picker values are read through SelectedIndex. A picker with no selection (-1)
                // makes the indexer throw, and the catch below reports that error.
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("subid", mSUBID.ToString()),
                    new KeyValuePair<string, string>("memberid", InitData.mLoginID.ToString()),
                    new KeyValuePair<string, string>("membername", MemberName.Text),
                    new KeyValuePair<string, string>("gender", picGender.Items[picGender.SelectedIndex]),
                    new KeyValuePair<string, string>("relation", picRelation.Items[picRelation.SelectedIndex]),
                    new KeyValuePair<string, string>("birthdate", picDOB.Date.ToString("dd-MMM-yyyy")),
                    new KeyValuePair<string, string>("occupation", picOccupation.Items[picOccupation.SelectedIndex]),
                    new KeyValuePair<string, string>("bloodgroup", picBloodGroup.Items[picBloodGroup.SelectedIndex]),
                    new KeyValuePair<string, string>("occupdetails", ""),
                    new KeyValuePair<string, string>("VoterSrNo", VoterSrno.Text),
                    new KeyValuePair<string, string>("VoterID", VoterID.Text),
                    new KeyValuePair<string, string>("updateby", InitData.LoginID.ToString()),
                });

                HttpClient client = new HttpClient();
                // EnsureSuccessStatusCode turns a non-success status into an exception, so the
                // form stays open and the error is shown. On success, the server's response text
                // becomes the message.
                var output = await (await client.PostAsync(InitData.URL + "familydetails", values)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;

                // Not awaited, so the list reloads while the message is displayed.
                LoadData();

                await DisplayAlert("Message", output, "Ok");
                overlay.IsVisible = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Other users can tap rows, but the form does not open for them.
        /// </summary>
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID)
            {

                if (e.SelectedItem != null)
                {
                    SubMembers member = (SubMembers)e.SelectedItem;

                    MemberName.Text = member.membername;
                    picRelation.SelectedIndex = picRelation.Items.IndexOf(member.relation);
                    picOccupation.SelectedIndex = picOccupation.Items.IndexOf(member.occupation);
                    picBloodGroup.SelectedIndex = picBloodGroup.Items.IndexOf(member.bloodgroup);
                    picGender.SelectedIndex = picGender.Items.IndexOf(member.gender);
                    // The list query replaces a missing birthdate with a date, so a value is
                    // always assigned here.
                    picDOB.Date = member.birthdate;

                    // Editing keeps the row's key, so the save posts this subid instead of 0.
                    mSUBID = (int)member.subid;
                    VoterSrno.Text = member.votersrno.ToString();
                    VoterID.Text = member.voterid;

                    if (InitData.UserType == 0)
                    {
                        BtnDelete.IsVisible = true;
                    }

                    AddEdit_Data.IsVisible = true;

                    // Clearing the selection lets the same row be tapped again. It raises this
                    // handler with null, which the check above ignores.
                    listDetail.SelectedItem = null;
                }
            }
        }

        private void listDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            // LoadData is not awaited, so IsBusy turns false before the reload has finished.
            LoadData();
            IsBusy = false;
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            DeleteRecord();
        }

        protected async void DeleteRecord()
        {
            try
            {
                overlay.IsVisible = true;

                HttpClient client = new HttpClient();

                // Deletes the record held in mSUBID. The delete button is shown only for UserType
                // 0 after a row was selected.
                string response = await (await client.GetAsync(InitData.URL + "familydetails/delete?tID=" + mSUBID.ToString())).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                // Not awaited; the list reloads while the response is being shown.
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("", response, "Ok");

                AddEdit_Data.IsVisible = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Writing the uppercased text raises this handler again. The text is then unchanged, so
        /// the repetition stops.
        /// </summary>
        private void VoterID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (((Entry)sender).Text != null)
            {
                ((Entry)sender).Text = ((Entry)sender).Text.ToUpper();
            }
        }

        /// <summary>
        /// Returns "" for null or empty input. The text is lowercased first because
        /// TextInfo.ToTitleCase leaves all-uppercase words as they are, so "ABC DEF" becomes "Abc
        /// Def".
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

    }
}
