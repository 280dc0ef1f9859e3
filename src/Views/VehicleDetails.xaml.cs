/*
 * Code-behind for a page that lists one member's vehicles from a web API and lets permitted users
 * add, edit and delete them. The constructor starts the list load and the two picker loads without
 * waiting for them. Selecting a row or pressing the floating button fills the shared edit panel
 * and sets mID, which later decides whether a save adds or updates and which record the delete
 * call targets. Save checks both entries first, then posts form data and reloads the list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using System.Globalization;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDetails : ContentPage
    {
        
        public VehicleDetails()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML bindings such as IsBusy resolve against this
            // class.
            this.BindingContext = this;
            LoadData();
            LoadPickerData();
            // Only user type 0 can see the delete button.
            if (InitData.UserType == 0)
                BtnDelete.IsVisible = true;
            // Adding needs the feature flag plus either user type 0 or a login that matches the
            // member whose vehicles are shown.
            if (InitData.addvehicle_enable)
            {
                if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID)
                    FloatingActionButton.IsVisible = true;
            }
        }
        /// <summary>
        /// ID of the vehicle in the edit panel; 0 means a new vehicle for AddUpdateData.
        /// </summary>
        int mID;
        ObservableCollection<MemberVehicle> ListViewData;
        /// <summary>
        /// Alternation state shared across every cell appearance, so stripes follow appearance
        /// order rather than item index.
        /// </summary>
        bool isRowEven;
        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell cell = (ViewCell)sender;
            if (cell.View != null)
            {
                // Cells already coloured keep their colour, and the toggle only flips when a
                // colour is assigned. For example, the first new cell gets White, the next
                // LightGray, then White again.
                if (cell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                    {
                        cell.View.BackgroundColor = Color.LightGray;
                    }
                    else
                    {
                        cell.View.BackgroundColor = Color.White;
                    }
                    isRowEven = !isRowEven;
                }
            }
        }
        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Editing uses the same permission check as the floating add button in the
            // constructor.
            if (InitData.addvehicle_enable)
            {
                if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID)
                {
                    if (e.SelectedItem != null)
                    {
                        var cItem = e.SelectedItem as MemberVehicle;
                        mID = (int)cItem.ID;
                        Name.Text = cItem.VehicleName;
                        Number.Text = cItem.VehicleNo;
                        // Picker items come from the loaded lists, so IndexOf finds the stored
                        // name; a name that isn't listed gives -1 and leaves the picker with no
                        // selection.
                        picCompany.SelectedIndex = picCompany.Items.IndexOf(cItem.Company);
                        picType.SelectedIndex = picType.Items.IndexOf(cItem.VehicleType);
                        AddEdit_Data.IsVisible = true;
                        // Clearing the selection lets the same row be tapped again; it also raises
                        // this event with a null item, which the null check above ignores.
                        ListDetail.SelectedItem = null;
                    }
                }
            }
        }
        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            this.IsBusy = true;
            LoadData();
            this.IsBusy = false;
        }
        protected async void LoadData() 
        {
            try
            {

                HttpClient client = new HttpClient();
                // Always fetches the vehicles of mLoginID, the member being viewed, not the
                // logged-in user.
                var uri = new System.Uri(InitData.URL + "vehicle" + "?id=" + InitData.mLoginID.ToString());
                var response = await client.GetAsync(uri);
                var content = await response.Content.ReadAsStringAsync();
                List<MemberVehicle> vehicles = JsonConvert.DeserializeObject<List<MemberVehicle>>(content);

                ListViewData = new ObservableCollection<MemberVehicle>(vehicles);
                
                // An empty result clears the list instead of binding an empty collection.
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
                }
                else
                {
                    ListDetail.ItemsSource = null;
                }
            }
            catch (Exception ex)
            { await DisplayAlert("Error", ex.Message, "Ok"); }
        }
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            // The type and company loads sit in separate try blocks, so one failing still lets the
            // other fill its picker; failures are dropped silently.
            try
            {

                HttpClient client = new HttpClient();
                var uri = new System.Uri(InitData.URL + "vehicle/VehicleType");
                var response = await client.GetAsync(uri);
                var content = await response.Content.ReadAsStringAsync();
                // ClsVehicleType.ToString returns the type name, which becomes the picker's
                // display text and the string matched in ListDetail_ItemSelected.
                List<ClsVehicleType> _getData = JsonConvert.DeserializeObject<List<ClsVehicleType>>(content);

                ObservableCollection<ClsVehicleType> ViewData = new ObservableCollection<ClsVehicleType>(_getData);
                // An empty list leaves the picker's previous source in place.
                if (ViewData.Count > 0)
                {
                    picType.ItemsSource = ViewData;
                }
            }
            catch (Exception)
            { }
            try
            {

                HttpClient client = new HttpClient();
                var uri = new System.Uri(InitData.URL + "vehicle/vehiclecompany");
                var response = await client.GetAsync(uri);
                var content = await response.Content.ReadAsStringAsync();
                List<ClsVehicleCompany> _getData = JsonConvert.DeserializeObject<List<ClsVehicleCompany>>(content);

                ObservableCollection<ClsVehicleCompany> ViewData = new ObservableCollection<ClsVehicleCompany>(_getData);
                if (ViewData.Count > 0)
                {
                    picCompany.ItemsSource = ViewData;
                }

            }
            catch (Exception)
            { }
            // The overlay is hidden only after both requests finish, whichever way they end.
            overlay.IsVisible = false;
        }
        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            // Resetting mID to 0 makes the next save create a record rather than update one.
            mID = 0;
            picCompany.SelectedIndex = 0;
            picType.SelectedIndex= 0;
            Name.Text = "";
            Number.Text = "";
            AddEdit_Data.IsVisible = true;
        }
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool isError = false;
            bool isNumberError = false;
            bool isNameError = false;

            // The number needs at least 8 characters and the name at least 3; for example, "AB" as
            // a name fails.
            if (Number.Text == null)
            {
                isError = true;
                isNumberError = true;
            }
            else if (Number.Text.Length < 8)
            {
                isError = true;
                isNumberError = true;
            }
            if (Name.Text == null)
            {
                isError = true;
                isNameError = true;
            }
            else if (Name.Text.Length < 3)
            {
                isError = true;
                isNameError = true;
            }
            if (isError == false)
            {
                AddUpdateData();
            }
            else
            {
                if (isNumberError)
                {
                    Number.BackgroundColor = Xamarin.Forms.Color.Red;
                    Number.TextColor = Xamarin.Forms.Color.White;
                    // Name is focused last, so when both entries fail the cursor ends on Name. The
                    // red highlight stays until the user types, when the TextChanged handlers
                    // reset it.
                    Number.Focus();
                }
                if (isNameError)
                {
                    Name.BackgroundColor = Xamarin.Forms.Color.Red;
                    Name.TextColor = Xamarin.Forms.Color.White;
                    Name.Focus();
                }
            }
        }
        protected async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;

                // vehicleid carries mID, 0 for a new vehicle, and the picker values are sent as
                // their display strings. A picker with no selection makes the index lookup throw,
                // which ends in the catch block.
                var data = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("action","addupdatevehicle"),
                    new KeyValuePair<string, string>("memberid", InitData.mLoginID.ToString()),
                    new KeyValuePair<string, string>("vehicleid", mID.ToString()),
                    new KeyValuePair<string, string>("vehiclename",Name.Text),
                    new KeyValuePair<string, string>("vehicleno",Number.Text),
                    new KeyValuePair<string, string>("vehicletype",picType.Items[picType.SelectedIndex]),
                    new KeyValuePair<string, string>("company",picCompany.Items[picCompany.SelectedIndex]),
                    new KeyValuePair<string, string>("updateby",InitData.LoginID.ToString())
                }) ;

                var client = new HttpClient();
                var uri = new System.Uri(InitData.URL + "vehicle");
                var response = await client.PostAsync(uri, data);
                // Any status outside 2xx throws here, so the panel stays open and the catch shows
                // the error.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;
                // LoadData is started without awaiting, so the alert can appear before the list
                // refreshes.
                LoadData();
                // The server's response text is shown as the message.
                await DisplayAlert("Message", content, "Ok");

                overlay.IsVisible = false;

            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }


        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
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
                // Deletes whichever record mID holds, the row last loaded into the edit panel.
                var uri = new System.Uri(InitData.URL + "vehicle/delete" + "?id=" + mID.ToString());
                var response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                
                LoadData();
                overlay.IsVisible = false;
                await DisplayAlert("Title", "Delete Success ... !", "Ok");
                AddEdit_Data.IsVisible = false;
                

            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // Typing clears the red error styling that BtnSave_Clicked set.
            entry.BackgroundColor = Xamarin.Forms.Color.Transparent;
            entry.TextColor = Xamarin.Forms.Color.Black;
            // Assigning Text raises this event again, but the second pass produces the same text,
            // so it settles.
            entry.Text = ToTitleCase(entry.Text);
        }
        private void Number_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            entry.BackgroundColor = Xamarin.Forms.Color.Transparent;
            entry.TextColor = Xamarin.Forms.Color.Black;
            if (((Entry)sender).Text != null)
            {
                ((Entry)sender).Text = ((Entry)sender).Text.ToUpper();
            }
        }
        public string ToTitleCase(string str)
        {
            // Null or empty input returns an empty string, so the entry's text is never set to
            // null here.
            if (string.IsNullOrEmpty(str)) return "";
            // The text is lowered first because TextInfo.ToTitleCase leaves all-capital words
            // unchanged; "JOHN smith" becomes "John Smith" in cultures such as English.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }
    }

}
