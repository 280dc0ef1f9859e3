/*
 * Records a vehicle's movement through a remote SQL endpoint by sending each query as an HTTP GET
 * to InitData.URL plus "sql?query=". The constructor stores the vehicle id, current track type and
 * preset reason, then hooks Appearing. When the page appears, a vehicle already marked OUT gets a
 * confirm prompt that sets it back to IN. Otherwise the out form is shown and its reason picker is
 * filled from the server. Saving the form writes OUT, the person count and the reason for the same
 * id, then returns to the previous page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripEntry : ContentPage
    {
        private ObservableCollection<ClsVehicleReason> PickerReason;

        public TripEntry(string tracktype, int VehicleID, string vehicleno, string blockno, string membername, string Reason)
        {
            InitializeComponent();
            mID = VehicleID;
            lblMemberName.Text = "( " + blockno + " ) " + membername;
            lblVehicleNo.Text = vehicleno;
            mReason = Reason;
            mTrackType = tracktype;
            // The choice between the two flows is made in _Appring each time the page appears.
            Appearing += _Appring;
        }

        /// <summary>
        /// Row id of membervehicle used in the where clause of both updates.
        /// </summary>
        private int mID;
        private string mTrackType = "";
        private string mReason = "";

        private void _Appring(object sender, EventArgs e)
        {
            // "OUT" means the vehicle is outside, so the only action offered is moving it in. Any
            // other value shows the out form.
            if (mTrackType == "OUT")
            {
                TrackIn();
            }
            else
            {
                person.Focus();
                LoadPickerData();
                TrackOut.IsVisible = true;
            }
        }

        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                var sql = "select * from vw_VehicleTrackingReasons order by reasonname";
                var httpClient = new System.Net.Http.HttpClient();

                var response = await httpClient.GetAsync(InitData.URL + "sql?query=" + sql);
                var json = await response.Content.ReadAsStringAsync();
                var rows = JsonConvert.DeserializeObject<List<ClsVehicleReason>>(json);
                PickerReason = new ObservableCollection<ClsVehicleReason>(rows);
                if (PickerReason.Count > 0)
                {
                    reason.ItemsSource = PickerReason;
                    // Preselects the picker item whose text equals the reason passed to the
                    // constructor, located by its position in reason.Items.
                    reason.SelectedIndex = reason.Items.IndexOf(PickerReason.FirstOrDefault(x => x.reasonname.Equals(mReason)).reasonname.ToString());
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        private async void TrackIn()
        {
            string msg = string.Format("{0} move to INSIDE", lblVehicleNo.Text);
            var answer = await DisplayAlert("Question?", msg, "Yes", "No");
            // On "No" the page stays open and nothing is sent.
            if (answer)
            {
                overlay.IsVisible = true;
                try
                {
                    var sql = "Update membervehicle set tracktype='IN' where id=" + mID.ToString();
                    var httpClient = new System.Net.Http.HttpClient();

                    var response = await httpClient.GetAsync(InitData.URL + "sql?query=" + sql);
                    response.EnsureSuccessStatusCode();
                    var json = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }
                // The overlay is hidden and the page popped whether the update succeeded or not,
                // after any error alert.
                overlay.IsVisible = false;
                await Navigation.PopAsync();
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // If the person field is empty or no reason is selected, the click does nothing.
            if (!string.IsNullOrEmpty(person.Text) && reason.SelectedIndex >= 0)
            {
                int persons;
                // The count must parse as a positive integer, so "0" or "abc" shows the alert.
                if (int.TryParse(person.Text, out persons) && persons > 0)
                {
                    overlay.IsVisible = true;
                    try
                    {
                        // Single quotes are doubled so the text fits inside the quoted SQL
                        // literal, e.g. "Doctor's visit" becomes "Doctor''s visit".
                        var reasonText = reason.Items[reason.SelectedIndex].ToString().Replace("'", "''");
                        var sql = "Update membervehicle set tracktype='OUT', persons=" + persons.ToString() + ",move_reason='" + reasonText + "' where id=" + mID.ToString();
                        var httpClient = new System.Net.Http.HttpClient();

                        var response = await httpClient.GetAsync(InitData.URL + "sql?query=" + sql);
                        response.EnsureSuccessStatusCode();
                        var json = await response.Content.ReadAsStringAsync();
                        // The page is popped only after a success status. On failure the error is
                        // shown and the form stays open.
                        await Navigation.PopAsync();
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Error", ex.Message, "Ok");
                    }
                    overlay.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("Error", "No of Person Required...", "Close");
                }
            }
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Returns to the previous page without sending any update.
            Navigation.PopAsync();
        }
    }
}
