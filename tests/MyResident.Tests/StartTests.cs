/*
 * Checks what the app shows at start. When no member is remembered, or the remembered one is no
 * longer let in, it shows the sign-in page; otherwise it shows the dashboard. It shows the update
 * page when the store holds a newer version, and an error followed by sign-in when the network is
 * down.
 */
using System.Globalization;
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>Job 1: the start, from the remembered member, the store's version and the push token.</summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void NoRememberedMemberGivesTheSignInPage()
        {
            Start();
            Assert.IsType<MainPage>(Phone.Page);
        }

        [Fact]
        public void RememberedAdminReachesTheDashboardWithTheServersRights()
        {
            string screen = Start(1);
            Assert.IsType<DashBoardDetail>(Phone.Page);
            Assert.Contains("Asha Verma", screen);
            string menu = Do("menu");
            foreach (var entry in new[] { "Active Users", "Hall Booking", "Complaint", "Maintenance Funds" })
                Assert.Contains(entry, menu);
        }

        [Fact]
        public void RememberedMemberNoLongerLetInGetsTheSignInPage()
        {
            // Member 10 is remembered but no longer let in, so start falls back to sign-in.
            Start(10);
            Assert.IsType<MainPage>(Phone.Page);
        }

        [Fact]
        public void StartSubscribesTheDeviceToTheCommunityTopic()
        {
            Assert.Contains("[push] subscribed to topic calvotro", Start(1));
        }

        [Fact]
        public void NewerStoreVersionAsksForTheUpdateWhichOpensTheStoreAndStaysOnThePage()
        {
            // 1.5 is above the app's own 1.0, so start shows the update page; tapping Update opens
            // the store link but leaves the app open on that page.
            Rows("update storeapps set version = '1.5'");
            Assert.Contains("txtVer: New Version 1.5 is available", Start(1));
            Assert.IsType<UpdateAppsRequired>(Phone.Page);
            Assert.DoesNotContain("[phone] app", Do("tap Update"));
            Assert.False(Phone.Closed);
            Assert.IsType<UpdateAppsRequired>(Phone.Page);
            Assert.Equal(new[] { "[phone] open https://itunes.apple.com/us/app/my-resident-app/id0000000000?ls=1&mt=8" }, Phone.Opened);
        }

        [Fact]
        public void VersionsAreReadWithAPointInAnyLanguage()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // French uses a comma as the decimal separator, so reading versions by the current
                // culture could misread them; the finally block restores the culture so other
                // tests are unaffected.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                Start(1);
                Assert.IsType<DashBoardDetail>(Phone.Page);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void StartWithoutNetworkShowsTheErrorAndGoesToSignIn()
        {
            StopApi();
            Start(1);
            Assert.StartsWith("Error: ", Phone.Alert);
            Do("alert");
            Assert.IsType<MainPage>(Phone.Page);
        }
    }
}
