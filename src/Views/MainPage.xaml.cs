/*
 * Logs a resident in with a mobile number and a one-time code. When the tenth digit is typed, the
 * number is posted to the server's Login endpoint, and the first returned record's member id,
 * code, numbers and name are stored in the shared InitData fields. When the fourth code digit is
 * typed, the code is compared with the stored one, and the entered number with the stored primary
 * or alternate number. On a match, OpenDashBoard records the login, saves MemberID in the
 * application properties and replaces the root page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class MainPage : ContentPage
    {
        public static string mOTP;
        public MainPage()
        {
            InitializeComponent();
            BindingContext = this;
            txtMobile.Focus();
            CallUS.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // The tel: URI hands the fixed number to the phone dialer; the returned task
                    // is not awaited, so the command returns at once.
                    Launcher.OpenAsync(new Uri("tel:5550100000"));
                })
            });
        }
        private void TxtMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input past 10 characters is rolled back to the previous value, so the field holds at
            // most 10, and reaching exactly 10 starts the lookup.
            if (txtMobile.Text.Length > 10)
                txtMobile.Text = e.OldTextValue;
            if (txtMobile.Text.Length == 10)
                SendOTP();
        }
        protected async void SendOTP()
        {
            // The overlay stays up for the whole request and is hidden after both a result and a
            // caught exception.
            overlay.IsVisible = true;

            try
            {
                // assemble key value pairs of data passed
                var queryPairs = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("mobileno",txtMobile.Text),
                };
                var formContent = new FormUrlEncodedContent(queryPairs);

                // post the data to the urlEndPoint
                HttpClient client = new HttpClient();
                HttpResponseMessage retResult = await client.PostAsync(InitData.URL + "Login", formContent);
                var retValue = await retResult.Content.ReadAsStringAsync();

                // The response must be a JSON array; only its first record is used, and an empty
                // array means the number is unknown to the server.
                ObservableCollection<JData> jList = new ObservableCollection<JData>(JsonConvert.DeserializeObject<List<JData>>(retValue));
                if (jList.Count > 0)
                {
                    JData r = jList.FirstOrDefault();
                    InitData.LoginID = (int)r.MemberID;
                    InitData.mOTP = r.otp;
                    InitData.MobileNo = r.ContactNo;
                    InitData.AlternateNo = r.alternateno;
                    InitData.UserName = r.MemberName;
                    // Focus moves to the code field so the user can type the code at once.
                    txtOTP.Focus();
                }
                else
                {
                    await DisplayAlert("Error...!", "Mobile No. not registered", "Ok");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }
        private void txtOTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtOTP.Text.Length > 4)
                txtOTP.Text = e.OldTextValue;

            if (txtOTP.Text.Length == 4)
            {
                // Both the code and the number must match; any mismatch falls through to the
                // alert, and the return skips that alert after navigation.
                if (InitData.mOTP == txtOTP.Text)
                {
                    if (InitData.MobileNo == txtMobile.Text || InitData.AlternateNo == txtMobile.Text)
                    {
                        OpenDashBoard();
                        return;
                    }
                }
                DisplayAlert("Error", "Wrong OTP", "Ok");
            }
        }
        public static void OpenDashBoard()
        {
            // UserType 1 is outside the values 0 and 4 that MaintenanceReceipt treats as edit
            // rights.
            InitData.mLoginID = InitData.LoginID;
            InitData.UserType = 1;
            Application.Current.Properties["MemberID"] = InitData.LoginID;
            // The save is not awaited, so the root page is replaced before the properties finish
            // writing.
            Application.Current.SavePropertiesAsync();
            Application.Current.MainPage = new DashBoard();
        }
    }
}
