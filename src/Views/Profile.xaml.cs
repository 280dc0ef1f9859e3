/*
 * Shows and edits the profile of the member whose id is InitData.mLoginID. The constructor starts
 * an async GET of "Profile?id=<id>" and fills the entries from the first record returned. Save
 * posts the entry texts as a form to "Profile" and shows the server's reply text in an alert.
 * During each request the overlay is visible, and it is hidden again whether the request succeeds
 * or fails. The Save button is made visible only for UserType 0 or when the logged-in LoginID
 * equals mLoginID.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        public Profile()
        {
            InitializeComponent();
            BindingContext = this;
            // LoadData is async void, so the constructor returns at its first await. The entries
            // are filled later, when the response arrives on the UI context, and an error there
            // cannot reach the constructor.
            LoadData();
            if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID)
            {
                BtnSave.IsVisible = true;
            }
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient client = new HttpClient();
                string output = await (await client.GetAsync(InitData.URL + "Profile?id=" + InitData.mLoginID.ToString())).Content.ReadAsStringAsync();
                List<ClsMyProfile> data = JsonConvert.DeserializeObject<List<ClsMyProfile>>(output);
                // An empty list leaves the entries as they were. A body of "null" deserializes to
                // a null list, and the NullReferenceException it then throws is swallowed by the
                // empty catch, as are network and JSON errors.
                if (data.Count > 0)
                {
                    MemberName.Text = data[0].membername;
                    MemberType.Text = data[0].membertype;
                    ContactNo.Text = data[0].contactno;
                    AlternateNo.Text = data[0].alternateno;
                    WhatsAppCountry.Text = data[0].whatsappcountry.ToString();
                    WhatsAppNo.Text = data[0].whatsappno;
                }
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                // The keys are the form field names the endpoint receives. memberid always comes
                // from mLoginID, not from an entry, so the post updates the member whose profile
                // was loaded.
                var values = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("memberid", InitData.mLoginID.ToString()),
                    new KeyValuePair<string, string>("membername", MemberName.Text),
                    new KeyValuePair<string, string>("membertype", MemberType.Text),
                    new KeyValuePair<string, string>("contactno", ContactNo.Text),
                    new KeyValuePair<string, string>("alternateno", AlternateNo.Text),
                    new KeyValuePair<string, string>("whatsappcountry", WhatsAppCountry.Text),
                    new KeyValuePair<string, string>("whatsappno", WhatsAppNo.Text),
                });

                HttpClient client = new HttpClient();
                var output = await (await client.PostAsync(InitData.URL + "Profile", values)).Content.ReadAsStringAsync();

                // The overlay is hidden before awaiting the alert, so the spinner does not stay
                // over the page while the message waits for Ok. On an exception the hide below
                // still runs.
                overlay.IsVisible = false;
                await DisplayAlert("Message", output, "Ok");
            }
            catch (Exception)
            {
            }
            overlay.IsVisible = false;
        }
    }
}
