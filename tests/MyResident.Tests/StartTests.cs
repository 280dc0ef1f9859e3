using MyResident.Views;
using Xamarin.Forms;
using Xunit;

namespace MyResident.Tests
{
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
            Assert.Equal(0, InitData.UserType);
            Assert.True(InitData.hallbooking_enable && InitData.maintenance_enable && InitData.complaint_enable && InitData.addvehicle_enable);
            Assert.Contains("Active Users", Do("menu"));
        }
    }
}
