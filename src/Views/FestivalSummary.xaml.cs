/*
 * Shows summary rows for every function whose name starts with the given alias and links to the
 * page of members who have not paid. The constructor stores the alias and starts LoadData, and
 * pull-to-refresh calls it again. The title is set on each Appearing event, so it comes back after
 * BtnPending_Clicked blanks it. Cell_Appearing stripes the rows with isRowEven.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FestivalSummary : ContentPage
    {
        ObservableCollection<ClsFestivalSummary> ListViewData;
        bool isRowEven;
        string _alias;
        public FestivalSummary(string alias)
        {
            InitializeComponent();
            _alias = alias;
            this.BindingContext = this;
            // The title is set on every appearance rather than once, because BtnPending_Clicked
            // clears it before navigating away.
            this.Appearing += _Appring;
            LoadData();
        }

        void _Appring(object sender, EventArgs e)
        {
            Title = _alias + " Summary";
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            this.IsBusy = true;
            // LoadData returns at its first await, so IsBusy drops at once while the overlay stays
            // up.
            LoadData();
            this.IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                // Quotes in the alias are doubled; the trailing % turns the alias into a name
                // prefix.
                string _sqlstr = "select * from vw_festival_summary where funcname like '" + (_alias ?? "").Replace("'", "''") + "%'";

                var formContent = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("sql", _sqlstr),
                });

                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", formContent);
                string allresults = await response.Content.ReadAsStringAsync();
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClsFestivalSummary>>(allresults);

                ListViewData = new ObservableCollection<ClsFestivalSummary>(data);
                ListDetail.ItemsSource = ListViewData;


            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous items, and the overlay is still hidden
                // below.
                await DisplayAlert("Error", ex.Message, "Ok");
            }

            overlay.IsVisible = false;

        }


        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell vc = (ViewCell)sender;

            if (vc.View != null)
                if (vc.View.BackgroundColor == Xamarin.Forms.Color.Default)
                {
                    if (isRowEven)
                        vc.View.BackgroundColor = Xamarin.Forms.Color.LightGray;
                    else
                        vc.View.BackgroundColor = Xamarin.Forms.Color.White;

                    isRowEven = !isRowEven;
                }
        }

        private void BtnPending_Clicked(object sender, EventArgs e)
        {
            // The title stays blank while the pending page is on top; _Appring restores it on
            // return.
            Title = "";

            Navigation.PushAsync(new Festival_Pending(_alias));
        }
    }
}
