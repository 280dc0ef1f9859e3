/*
 * Home dashboard page that loads member data from a web API and opens other pages from tapped
 * tiles. The constructor builds the UI and, only on the first construction per run, shows the
 * first notice-board entry in an alert, using a static flag on InitData. Each time the page
 * appears, _Appring resets the title, shows or hides the maintenance banner and calls InitLogin.
 * InitLogin fills in the member name and dues text and stores the BlockID on InitData for other
 * pages. Both requests build their address from InitData.URL, so it must be set before this page
 * is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardDetail : ContentPage
    {

        public DashBoardDetail()
        {
            InitializeComponent();
            
            BindingContext = this;

            

            // The flag is shared static state and is cleared before the fetch, so later instances
            // skip the notice board even if this fetch fails; LoadNoticeBoard is async void and
            // not awaited, so the constructor carries on at once.
            if (InitData.LoadFirstTime)
            {
                InitData.LoadFirstTime = false;
                LoadNoticeBoard();

            }
            // Subscribing here makes InitLogin run again on every return to this page, which
            // refreshes the dues text.
            Appearing += _Appring;
            
            MainUnPaid.IsVisible = true;
            
        }
        private void _Appring(object sender, EventArgs e)
        {

            Title = "Home";
            if (InitData.maintenance_enable)
            {
                // The background is only ever set, never reset, so it stays WhiteSmoke once the
                // flag has been true.
                stack_maintenance.BackgroundColor = Color.WhiteSmoke;
            }
            PendMain.IsVisible = InitData.maintenance_enable;
            InitLogin();
            
        }

        private async void LoadNoticeBoard()
        {
            try
            {
                HttpClient hcNoticeBoard = new HttpClient();
                // The whole body must be a JSON array; a failed request or any other shape throws
                // and is shown by the catch below.
                ObservableCollection<ClsNoticeBoard> ocNoticeBoard = new ObservableCollection<ClsNoticeBoard>(JsonConvert.DeserializeObject<List<ClsNoticeBoard>>(await (await hcNoticeBoard.GetAsync(InitData.URL + "NoticeBoard")).Content.ReadAsStringAsync()));
                if (ocNoticeBoard.Count > 0)
                {
                    // Only the first notice is shown, with its onboard text as the alert body.
                    ClsNoticeBoard notice = ocNoticeBoard.FirstOrDefault();
                    await DisplayAlert("Information", notice.onboard, "Close");
                }
                
            }
            catch (Exception e)
            {
                await DisplayAlert("Error in Alert", e.Message, "Close");
            }
        }
        private void Image1_Tapped(object sender, EventArgs e)
        {
            
            // _Appring sets the title back to "Home" when this page appears again.
            Title = "";
            // The gesture parameter must be numeric or Convert throws; numbers outside 1 to 9
            // match no case and do nothing.
            int tile = Convert.ToInt32(((TappedEventArgs)e).Parameter.ToString());
            switch (tile)
            {
                case 1:
                    Navigation.PushAsync(new BlockDetails());

                    break;
                case 2:
                    Navigation.PushAsync(new FamilyDetails());
                    break;
                case 3:
                    Navigation.PushAsync(new VehicleDetails());
                    break;
                case 4:
                    Navigation.PushAsync(new Profile());
                    break;
                case 5:
                    Navigation.PushAsync(new Members_Review());
                    break;
                case 6:
                    Navigation.PushAsync(new BloodGroupList());
                    break;
                case 7:
                    Navigation.PushAsync(new List_Committee());
                    break;
                case 8:
                    var request = new ShareTextRequest
                    {
                        Title = "Maple Court Residency",
                        Text = "My Maple Court Apps Download Link",
                        Uri = "https://m.maplecourt.example/apps"
                    };
                    // The share task is discarded, so its outcome is never observed.
                    _ = Share.RequestAsync(request);
                    break;
                case 9:
                    Navigation.PushAsync(new About());
                    break;
            }

        }

        protected async void InitLogin()
        {
            // Any failure is swallowed, leaving the labels as they were.
            try
            {
                HttpClient hc = new HttpClient();
                ObservableCollection<JData> jd = new ObservableCollection<JData>(JsonConvert.DeserializeObject<List<JData>>(await (await hc.GetAsync(InitData.URL + "login/GetMemberInfo?id=" + InitData.mLoginID.ToString())).Content.ReadAsStringAsync()));
                if (jd.Count > 0)
                {
                    JData j = jd.FirstOrDefault();
                    LoginAs.Text = j.MemberName;
                    InitData.BlockID = (int)j.BlockID;
                    // With a PendingAmount of 1500, the label reads "Your Pending Rs. 1500, pay as
                    // soon as possible"; zero or a negative amount gives the no-dues text.
                    if(j.PendingAmount > 0)
                    {
                        PendMain.Text = $"Your Pending Rs. {j.PendingAmount}, pay as soon as possible";

                    }
                    else
                    {
                        
                        
                        PendMain.Text = $"You don't have any dues, Thank You";
                        PendMain.TextColor = Color.PaleVioletRed;
                    }


                }
            }
            catch (Exception)
            {
            }
        }
    }
}
