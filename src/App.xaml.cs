/*
 * Decides the first page at startup and registers the push-notification handlers. A LoadingPage is
 * shown, and the app's own version is parsed into av. With no saved MemberID the sign-in MainPage
 * follows at once. Otherwise a platform-specific store lookup puts the published version into pv:
 * if av < pv, UpdateAppsRequired is shown; if not, InitUser calls the login endpoint and fills the
 * static InitData before choosing DashBoard or MainPage. The version checks are async void and are
 * not awaited, so the constructor returns while LoadingPage is still showing.
 */
using MyResident.Views;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace MyResident
{
    public partial class App : Application
    {
        /// <summary>
        /// pv holds the store version and is handed to UpdateAppsRequired; av holds the installed
        /// version. Both are compared only after the store lookup completes.
        /// </summary>
        decimal pv,av;
        public App()
        {
            InitializeComponent();
            // LoadingPage stays up until a store check or InitUser replaces MainPage, unless the
            // else branch below replaces it first.
            MainPage = new LoadingPage();
            // InitData.AppVersion must parse as a single decimal such as 1.25 (with a point, whatever
            // the device's language), or decimal.Parse throws here.
            av = decimal.Parse(InitData.AppVersion, CultureInfo.InvariantCulture);
            if (Current.Properties.ContainsKey("MemberID"))
            {
                // The saved property must be a boxed int or the cast throws. The same ID goes into
                // both mLoginID and LoginID, and InitUser reads LoginID.
                InitData.mLoginID = InitData.LoginID = (int)Current.Properties["MemberID"];
                if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                {
                    // Fire-and-forget: the constructor does not wait, and the page changes later
                    // from GetIosStoreAppVersion.
                    GetIosStoreAppVersion();
                }
                if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                {
                    GetAndroidStoreAppVersion();
                }
            }
            else
            {
                MainPage = new MainPage();
            }
            CrossFirebasePushNotification.Current.OnTokenRefresh
               += (s, p) =>
               {

                   // Subscribes to a fixed topic every time the token is refreshed.
                   CrossFirebasePushNotification.Current.Subscribe("calvotro");
               };


            CrossFirebasePushNotification.Current.OnNotificationReceived
                += (s, p) =>
                {
                    
                };


            CrossFirebasePushNotification.Current.OnNotificationOpened
               += (s, p) =>
               {
                   foreach (var data in p.Data)
                   {
                   }
               };
        }

       

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        protected async void InitUser()
        {
            // Any failure, such as no network or a bad reply, is shown, and the member goes back to
            // the sign-in page.
            try
            {
                HttpClient client = new HttpClient();
                // The query carries the member ID, a device description in the form "name version
                // (appversion)" and the current push token.
                var response = await client.GetAsync(InitData.URL + "login?id="
                           + InitData.LoginID.ToString()+ "&DeviceInfo=" + InitData.DeviceName + " " + InitData.DeviceVersion + " (" + InitData.AppVersion + ")" + "&devicetoken=" + CrossFirebasePushNotification.Current.Token);
                response.EnsureSuccessStatusCode();
                var set = await response.Content.ReadAsStringAsync();
                ObservableCollection<JData> resultlist;
                // The reply must be a JSON array of JData. An empty array sends the member to
                // sign-in. A JSON null makes the collection constructor throw, which the catch
                // then reports.
                resultlist = new ObservableCollection<JData>(JsonConvert.DeserializeObject<List<JData>>(set));
                if (resultlist.Count > 0)
                {
                    // Only the first record is used; any further records are ignored.
                    JData j = resultlist.FirstOrDefault();
                    InitData.UserType = j.usertype;
                    InitData.UserName = j.MemberName;
                    InitData.hallbooking_enable = j.hallbooking;
                    InitData.maintenance_enable = j.maintenance;
                    InitData.complaint_enable = j.complaint;
                    InitData.addvehicle_enable = j.addvehicle;
                    // The user type, name and four feature flags are now in InitData before the
                    // dashboard is built.
                    MainPage = new DashBoard();
                }
                else
                {
                    MainPage = new MainPage();
                }
            }
            catch (Exception ex)
            {
                // The alert appears on the page still showing, normally LoadingPage, before the
                // sign-in page replaces it.
                await MainPage.DisplayAlert("Error", ex.Message, "Ok");
                MainPage = new MainPage();
            }
        }
        public async void GetIosStoreAppVersion()
        {
            string version = null;
            string bundleId = "com.zaldazo.calvotro";

            var uri = "http://itunes.apple.com/lookup?bundleId=" + bundleId;

            try
            {
                using (var webClient = new System.Net.WebClient())
                {

                    var jsonData = await webClient.DownloadStringTaskAsync(uri);
                    var itunesResultObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonData);
                    // The lookup JSON is accepted only when it has a resultCount above zero.
                    // Otherwise version stays null.
                    if ((itunesResultObject != null) && (itunesResultObject.Count >= 1) && (itunesResultObject["resultCount"] != null) && (System.Convert.ToInt32(itunesResultObject["resultCount"].ToString()) > 0))
                    {
                        // Each nested value is re-serialised with ToString and parsed again, first
                        // the results array and then its first element.
                        var versionInfoList = JsonConvert.DeserializeObject<List<object>>(itunesResultObject["results"].ToString());
                        if ((versionInfoList != null) && (versionInfoList.Count > 0))
                        {
                            var versionInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(versionInfoList[0].ToString());
                            // A first result with no version key gives an empty string, which is
                            // then treated like a failed lookup.
                            version = versionInfo.ContainsKey("version") ? versionInfo["version"].ToString() : string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            if (string.IsNullOrEmpty(version))
            {
                // An empty or failed lookup becomes 0.00, so av < pv is false for any non-negative
                // av and sign-in goes ahead.
                version = "0.00";
            }
            pv = decimal.Parse(version, CultureInfo.InvariantCulture);
            if(av < pv)
            {
                // Example: av 1.25 and store 1.30 gives 1.25 < 1.30, so the update page is shown
                // and InitUser is not called.
                MainPage = new UpdateAppsRequired(pv);
            }
            else
            {
                InitUser();
            }
        }
        public async void GetAndroidStoreAppVersion()
        {
            string version = null;

            // The fetch runs on the thread pool. Awaiting it returns to the caller's context
            // before MainPage is set.
            version = await Task<String>.Run(async () => {
                var url = new Uri("https://play.google.com/store/apps/details?id=com.zaldazo.evvemex&hl=en");
                using (var client = new HttpClient()) // send request to view source
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        // These headers ask for the store's HTML page as a desktop browser would;
                        // the version is then scraped from that page.
                        request.Headers.TryAddWithoutValidation("Accept", "text/html");
                        request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:19.0) Gecko/20100101 Firefox/19.0");
                        request.Headers.TryAddWithoutValidation("Accept-Charset", "ISO-8859-1");

                        try
                        {
                            using (var response = await client.SendAsync(request).ConfigureAwait(false))
                            {
                                response.EnsureSuccessStatusCode();
                                var html = await response.Content.ReadAsStringAsync().ConfigureAwait(false);//get response string

                                //pattern for version extraction
                                var rgx = new Regex(@"(?<=""htlgb"">)(\d{1,3}\.\d{1,3}\.{0,1}\d{0,3})(?=<\/span>)", RegexOptions.Compiled);
                                // The pattern captures a number such as 1.25 or 1.2.3 that lies
                                // between the text "htlgb"> and a closing span tag.
                                var matches = rgx.Matches(html);
                                // Only the first match is used. If nothing matches, "0.00" is
                                // returned, which lets sign-in proceed.
                                return (matches.Count > 0) ? matches[0].Value : "0.00";
                            }
                        }
                        catch
                        {
                            // Any failure in sending, status or reading is turned into the "Error"
                            // string instead of escaping the task.
                            return "Error";
                        }
                    }
                }
            });

            // "Error" comes from a failed request, status or read and, like no match, lets sign-in
            // proceed.
            if(version == "Error")
            {
                version = "0.00";
            }

            pv = decimal.Parse(version, CultureInfo.InvariantCulture);
            // Same rule as on iOS: the update page is shown only when the installed version is
            // strictly lower than the store version.
            if (av < pv)
            {
                MainPage = new UpdateAppsRequired(pv);
            }
            else
            {
                InitUser();
            }
        }
    }
}
