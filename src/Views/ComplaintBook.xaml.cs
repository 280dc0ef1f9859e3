/*
 * Shows complaints fetched from a remote endpoint that takes a SQL statement as a posted form
 * field, and lets users add complaints, delete their own or mark others' complaints as resolved.
 * The constructor starts two async loads, one for the list and one for the complaint-type picker,
 * and does not wait for either. Selecting a row stores its id in mID, which DeleteRecord and
 * ConfirmRecord then read. The add form sets mID to 0 before BtnSave_Clicked posts it. Every write
 * ends by calling LoadData to rebuild the list.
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
    public partial class ComplaintBook : ContentPage
    {
        /// <summary>
        /// Alternation flag for row colors, flipped by Cell_Appearing and reset to false by
        /// LoadData so each reload starts with a white row.
        /// </summary>
        bool isRowEven;
        /// <summary>
        /// Replaced wholesale on each LoadData rather than updated in place.
        /// </summary>
        ObservableCollection<ClsComplain> ListViewData = null;
        /// <summary>
        /// Id of the row last acted on, or 0 while the add form is in use.
        /// </summary>
        int mID;

        public ComplaintBook()
        {
            InitializeComponent();

            this.BindingContext = this;
            // Neither load is awaited, so they run concurrently and may finish in either order.
            LoadData();
            LoadPickerData();
            // Shows the add button when UserType is 0 or LoginID equals mLoginID; otherwise its
            // visibility is left as it was.
            if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID)
                FloatingActionButton.IsVisible = true;
        }

        private void Cell_Appearing(object sender, EventArgs e)
        {

            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // Only cells still at Color.Default are painted, so a recycled view that already
                // has a color keeps it and does not flip the alternation.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        viewCell.View.BackgroundColor = Color.LightGray;
                    else
                        viewCell.View.BackgroundColor = Color.White;

                    // Starting from false, the cells get White, LightGray, White, and so on.
                    isRowEven = !isRowEven;
                }
            }
        }

        protected async void LoadData()
        {
            try
            {
                // The body is expected to be a JSON array of ClsComplain ordered by regdate.
                var keyvalues = new List<KeyValuePair<string, string>>(); keyvalues.Add(new KeyValuePair<string, string>("sql", @"select * from vw_complaint order by regdate"));
                var content = new FormUrlEncodedContent(keyvalues);
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                var result = await response.Content.ReadAsStringAsync();
                // A null deserialization result makes the ObservableCollection constructor throw,
                // which the catch shows as an alert.
                List<ClsComplain> items = JsonConvert.DeserializeObject<List<ClsComplain>>(result);
                ListViewData = new ObservableCollection<ClsComplain>(items);
                ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            // Runs whether or not the load failed.
            isRowEven = false;

        }

        private async void LoadPickerData()
        {
            // The overlay is hidden again afterwards even on error, because the catch swallows the
            // exception.
            overlay.IsVisible = true;
            try
            {
                var keyvalues = new List<KeyValuePair<string, string>>(); keyvalues.Add(new KeyValuePair<string, string>("sql", @"select * from vw_list_complaintype"));
                var content = new FormUrlEncodedContent(keyvalues);
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                var result = await response.Content.ReadAsStringAsync();
                ObservableCollection<ClsCompType> items=new ObservableCollection<ClsCompType>( JsonConvert.DeserializeObject<List<ClsCompType>>(result));
                // An empty result leaves the picker's previous ItemsSource in place.
                if (items.Count > 0)
                {
                    picFor.ItemsSource = items;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;

        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Taps from other users are ignored, and their selection is not cleared.
            if (InitData.UserType == 0 || InitData.UserType == 2 || InitData.LoginID == InitData.mLoginID)
            {
                if (e.SelectedItem != null)
                {
                    ClsComplain obj = (ClsComplain)e.SelectedItem;
                    mID = obj.ID;
                    // Only complaints with an empty CompStatus can be acted on. The MemberID tests
                    // exclude each other, so at most one prompt opens: delete for the owner,
                    // resolve for a UserType 0 user who is not the owner.
                    if(obj.MemberID==InitData.mLoginID && obj.CompStatus=="")
                    {
                        DeleteRecord();
                    }
                    if(InitData.UserType==0 && obj.MemberID!=InitData.mLoginID && obj.CompStatus == "")
                    {
                        ConfirmRecord();
                    }
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData is async void and not awaited, so IsBusy returns to false at once, not when
            // the reload finishes.
            this.IsBusy = true;
            LoadData();
            this.IsBusy = false;
        }

        private async void DeleteRecord()
        {
            bool answer = await DisplayAlert("Delete", "Are You Sure ?", "Yes", "No");
            // Answering No changes nothing and does not reload.
            if (answer == true)
            {
                overlay.IsVisible = true;
                try
                {
                    var keyvalues = new List<KeyValuePair<string, string>>();
                    // Uses the mID that ListDetail_ItemSelected set just before this call.
                    keyvalues.Add(new KeyValuePair<string, string>("sql", @"delete from complaint where id=" + mID));
                    var content = new FormUrlEncodedContent(keyvalues);
                    var client = new HttpClient();
                    var response = await client.PostAsync(InitData.URL + "sql", content);
                    // A non-success status throws into the catch. The list is reloaded either way.
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
                // Not awaited, so the overlay hides before the refreshed rows arrive.
                LoadData();
                overlay.IsVisible = false;
            }
        }

        private async void ConfirmRecord()
        {
            bool answer = await DisplayAlert("Confirmation", "Are You Sure you want to Resolved this ?", "Yes", "No");
            if (answer == true)
            {
                overlay.IsVisible = true;
                try
                {
                    var keyvalues = new List<KeyValuePair<string, string>>();
                    // Records the server's current time and this user's LoginID against the
                    // selected id.
                    keyvalues.Add(new KeyValuePair<string, string>("sql", @"Update complaint set resolvedon=getdate(), resolvedby=" + InitData.LoginID + " where id=" + mID));
                    var content = new FormUrlEncodedContent(keyvalues);
                    var client = new HttpClient();
                    var response = await client.PostAsync(InitData.URL + "sql", content);
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
                LoadData();
                overlay.IsVisible = false;
            }
        }

        private void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            // Clearing mID makes the save carry id 0 rather than the last tapped row's id.
            mID = 0;
            picFor.SelectedIndex = 0;
            ComplaintFor.Text = "";
            AddEdit_Data.IsVisible = true;
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                var keyvalues = new List<KeyValuePair<string, string>>();
                keyvalues.Add(new KeyValuePair<string, string>("action", "addupdatecomplaint"));
                keyvalues.Add(new KeyValuePair<string, string>("id", mID.ToString()));
                keyvalues.Add(new KeyValuePair<string, string>("memberid", InitData.mLoginID.ToString()));
                // Sends the picker's item text at SelectedIndex. An index of -1 throws, and the
                // catch shows it as an alert.
                keyvalues.Add(new KeyValuePair<string, string>("compfor", picFor.Items[picFor.SelectedIndex]));
                keyvalues.Add(new KeyValuePair<string, string>("remarks", ComplaintFor.Text));
                var content = new FormUrlEncodedContent(keyvalues);
                var client = new HttpClient();
                // Unlike the SQL calls, this one posts to InitData.URL itself and selects the
                // operation with the "action" field.
                var response = await client.PostAsync(InitData.URL, content);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                // The form closes only on success, so after a failure it stays open with the
                // entered text.
                AddEdit_Data.IsVisible = false;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            overlay.IsVisible = false;
            // Reloads after success and after failure.
            LoadData();

        }
    }
}
