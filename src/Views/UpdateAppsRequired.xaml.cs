using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    public partial class UpdateAppsRequired : ContentPage
    {
        /// <summary>
        /// The version is formatted with the current culture, so the decimal separator follows
        /// device settings.
        /// </summary>
        public UpdateAppsRequired(decimal version)
        {
            InitializeComponent();
            txtVer.Text = string.Format("New Version {0} is available on Play Store\nPlease Update it",version);
        }

        private async void BtnUpdate_Clicked(object sender, EventArgs e)
        {
            // Only iOS and Android are handled, matched by exact platform string; on any other
            // platform the button does nothing. iOS opens the store and stays on this page (an iOS
            // app must not end itself); Android opens the store and exits.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Launcher.OpenAsync(new System.Uri("https://itunes.apple.com/us/app/my-resident-app/id0000000000?ls=1&mt=8"));
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                Launcher.OpenAsync(new System.Uri("https://play.google.com/store/apps/details?id=com.example.residentapp"));
                System.Environment.Exit(0);
            }
    }
    }
}
