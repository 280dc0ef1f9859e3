/*
 * Loads the rows of the vw_summary view from the server's SQL endpoint and shows them in a list
 * with alternating row shading. Data is fetched in the constructor and again on pull-to-refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;

namespace MyResident.Views
{ 
	public partial class Summary : ContentPage
	{
        ObservableCollection<ClsSummary> ListViewData;
        
        /// <summary>
        /// Flipped for each newly shaded cell, so consecutive cells alternate between light gray
        /// and white.
        /// </summary>
        bool isRowEven;

        public Summary ()
		{
			InitializeComponent ();
            BindingContext = this;


            LoadData();
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {

            IsBusy = true;

            LoadData();
            // LoadData is not awaited, so IsBusy is reset as soon as the request begins.
            IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                // The SQL text itself is sent as the value of the query parameter.
                var sql = "select * from vw_summary";
                HttpClient httpclient = new HttpClient();
                var response = await httpclient.GetAsync(InitData.URL + "sql?query=" + sql);
                // The status code is not checked, so the body is deserialized whatever the
                // response status; a body that is not valid JSON ends in the catch.
                string json = await response.Content.ReadAsStringAsync();
                List<ClsSummary> rows = JsonConvert.DeserializeObject<List<ClsSummary>>(json);
                ListViewData = new ObservableCollection<ClsSummary>(rows);
                ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex)
            {
                // On failure the list keeps whatever source it had before.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }

        void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell vCell = (ViewCell)sender;
            // Cells that are already colored keep their color, so reused cells do not flip the
            // shading again.
            if (vCell.View != null && vCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    vCell.View.BackgroundColor = Color.LightGray;
                }
                else
                {
                    vCell.View.BackgroundColor = Color.White;
                }

                isRowEven = !isRowEven;
            }
        }
    }
}
