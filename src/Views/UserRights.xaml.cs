/*
 * Lets a user see which members hold user types and change a member's type through an HTTP
 * endpoint that runs SQL text. The constructor starts LoadData for the rights list and
 * LoadPickerData for the user-type picker and the full member list. Picking a row in either list
 * stores the member id in mID and fills the edit panel. Save maps the chosen picker label back to
 * a type ID and posts an update, which then reloads the rights list.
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRights : ContentPage
    {
        /// <summary>
        /// Member id of the row last chosen in either list; AddUpdateData puts it in the update's
        /// where clause.
        /// </summary>
        int mID;
        ObservableCollection<ClsRights> ListViewData;
        ObservableCollection<ClsUserType> PickerUserType;
        ObservableCollection<ClsMemberMstRights> MemberMstData;

        public UserRights()
        {
            InitializeComponent();
            BindingContext = this;
            // LoadData and LoadPickerData are async void and not awaited, so both requests run
            // side by side and the constructor returns before any data arrives.
            LoadData();
            LoadPickerData();
        }

        /// <summary>
        /// Flips each time a cell is colored, so rows alternate gray and white in the order cells
        /// appear, not by item index.
        /// </summary>
        bool isRowEven;
        private void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // Only cells still at the default color are painted, so a view that already has a
                // color keeps it and does not flip the toggle again.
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

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsRights Model = (ClsRights)e.SelectedItem;
                // Rows with usertype 0 and the logged-in member's own row open no editor.
                if (Model.usertype != 0 && Model.memberid != InitData.LoginID)
                {
                    mID = (int)Model.memberid;
                    LblBlockNo.Text = Model.blockno;
                    LblMemberName.Text = Model.membername;
                    // Maps the numeric usertype to its label through PickerUserType, then finds
                    // that label's position in the picker; for usertype 2 it takes the entry with
                    // ID 2 and selects the index of its mField.
                    picType.SelectedIndex = picType.Items.IndexOf(PickerUserType.FirstOrDefault(x => x.ID.Equals((decimal)Convert.ToInt32(Model.usertype))).mField.ToString());
                    AddEdit_Rights.IsVisible = true;
                }
                // Clearing the selection lets the same row be tapped again.
                ListDetail.SelectedItem = null;
            }
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData is not awaited, so IsBusy goes back to false as soon as the request starts.
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        private void ActionAddButton_Clicked(object sender, EventArgs e) { AddEdit_Data.IsVisible = true; }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Reverses the mapping from the picker label to its ID; a chosen type with ID 0 is not
            // saved.
            int vType = (int)PickerUserType.FirstOrDefault(x => x.mField.Equals(picType.Items[picType.SelectedIndex])).ID;
            if (vType != 0)
            {
                AddUpdateData();
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e) { AddEdit_Rights.IsVisible = false; }

        protected async void LoadData()
        {
            try
            {
                // Leaves out usertype 1, so the list shows only members with some other type, and
                // joins in mField as the type's label.
                string rQry = "select mm.*, ut.mField from vw_membermst mm inner join vw_list_usertypes ut on ut.id=mm.usertype where usertype<>1 order by membername";
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "sql?query=" + rQry);
                var response = await client.GetAsync(uri);
                string json = await response.Content.ReadAsStringAsync();
                var APIData = JsonConvert.DeserializeObject<List<ClsRights>>(json);
                ListViewData = new ObservableCollection<ClsRights>(APIData);
                // With zero rows the list source and the count label keep their earlier values.
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                    RowCounts.Text = string.Format("Record(s) {0}", ListViewData.Count());
                }
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
        }

        /// <summary>
        /// Each request has its own try block, so a failed first request does not stop the second;
        /// errors are dropped without a message and the overlay hides either way.
        /// </summary>
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                #region Usertypes
                string rQry = "select * from vw_list_usertypes";
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "sql?query=" + rQry);
                var response = await client.GetAsync(uri);
                string json = await response.Content.ReadAsStringAsync();
                var APIData = JsonConvert.DeserializeObject<List<ClsUserType>>(json);
                PickerUserType = new ObservableCollection<ClsUserType>(APIData);
                if (PickerUserType.Count > 0) { picType.ItemsSource = PickerUserType; }
                #endregion
            }
            catch (Exception) { }
            try
            {
                #region Members
                // Returns every member, including usertype 1, which the main list leaves out.
                string rQry = "select blockid, blockno, memberid, membername, usertype from vw_membermst order by blockid";
                HttpClient client = new HttpClient();
                var uri = new Uri(InitData.URL + "sql?query=" + rQry);
                var response = await client.GetAsync(uri);
                string json = await response.Content.ReadAsStringAsync();
                var APIData = JsonConvert.DeserializeObject<List<ClsMemberMstRights>>(json);
                MemberMstData = new ObservableCollection<ClsMemberMstRights>(APIData);
                ListDetail_MemberMst.ItemsSource = MemberMstData;
            }
            catch (Exception) { }
            #endregion
            overlay.IsVisible = false;
        }

        protected async void AddUpdateData()
        {
            try
            {
                // The type ID is looked up again here rather than passed in from BtnSave_Clicked.
                int vType = (int)PickerUserType.FirstOrDefault(x => x.mField.Equals(picType.Items[picType.SelectedIndex])).ID;
                overlay.IsVisible = true;
                // The update is sent as the form field "sql" in a POST to the same base URL.
                var values = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("sql", "update membermst set usertype=" + vType + " where memberid=" + mID) });
                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", values);
                // A non-success status throws, and the catch hides the overlay and shows the
                // message.
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                // The reload is not awaited, so the success alert can show before the list
                // refreshes.
                LoadData();
                overlay.IsVisible = false;
                AddEdit_Rights.IsVisible = false;
                await DisplayAlert("Title", "Save Success ... !", "Ok");
            }
            catch (Exception ex) { IsBusy = false; overlay.IsVisible = false; await DisplayAlert("Error", ex.Message, "Ok"); }
        }

        private void ListDetail_MemberMst_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsMemberMstRights Datas = (ClsMemberMstRights)e.SelectedItem;
                // Only usertype 1 members, the ones missing from the main list, can be picked here
                // to be given another type.
                if (Datas.usertype == 1)
                {
                    mID = (int)Datas.memberid;
                    LblBlockNo.Text = Datas.blockno;
                    LblMemberName.Text = Datas.membername;
                    picType.SelectedIndex = picType.Items.IndexOf(PickerUserType.FirstOrDefault(x => x.ID.Equals((decimal)Convert.ToInt32(Datas.usertype))).mField.ToString());
                    // Hides the member picker and shows the edit panel in its place.
                    AddEdit_Data.IsVisible = false;
                    AddEdit_Rights.IsVisible = true;
                }
            }
            ListDetail_MemberMst.SelectedItem = null;
        }

        private void SearchinMemberMst_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search box restores the full member list.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ListDetail_MemberMst.ItemsSource = MemberMstData;
            }
            else if (MemberMstData != null)
            {
                // Block numbers are matched against the upper-cased text as stored, while names
                // are upper-cased on both sides; typing "a1" matches block "A1" but not a stored
                // "a1".
                var filterData = MemberMstData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper()));
                ListDetail_MemberMst.ItemsSource = filterData;
            }
        }
    }
}
