/*
 * Builds the About page: the constructor fills the version label and makes the call element open a
 * telephone URI when tapped, and the title is set each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            // Must run first, because it creates TxtVerison and CallUS, which the lines below use.
            InitializeComponent();
            BindingContext = this;
            Appearing += _Appring;
            // An AppVersion of 1.2 shows as "Ver. : 1.2".
            TxtVerison.Text = "Ver. : " + InitData.AppVersion;
            CallUS.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Launcher hands the tel: URI to the device, which handles it with its dialer.
                    Launcher.OpenAsync(new Uri("tel:5550100200"));
                })
            });
        }
        private void _Appring(object sender, EventArgs e)
        {
            Title = "About";
        }
    }
}
