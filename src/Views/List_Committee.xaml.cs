/*
 * Shows the committee members in a list fetched from the server, and dials a member's contact
 * number when a row is tapped. The constructor binds the page to itself and starts LoadData.
 * LoadData sends a fixed SQL query as a query-string parameter to the endpoint under InitData.URL,
 * deserializes the JSON into ClsCommittee rows, and sets them as the list source and the record
 * count. Rows get alternating shades as their cells appear, using a flag that is kept across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MyResident.Views
{
    public partial class List_Committee : ContentPage
    {
        ObservableCollection<ClsCommittee> ListViewData;
        Boolean isRowEven;

        public List_Committee()
        {
            InitializeComponent();
            BindingContext = this;

            // The title is set each time the page appears, not only once at construction.
            Appearing += _Appring;

            LoadData();
        }

        private void _Appring(object sender, EventArgs e)
        {
            Title = "Committee Members";
        }

        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsCommittee SelectedData = (ClsCommittee)e.SelectedItem;
                // Opens the tel: URI through the platform launcher, and the call is not awaited.
                Launcher.OpenAsync(new Uri("tel:" + SelectedData.contactno));
            }

            // Clearing the selection lets the same row be tapped again, because ItemSelected fires
            // only when the selection changes.
            ListDetail.SelectedItem = null;
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }

        protected async void LoadData()
        {
            // The overlay covers the whole request and is hidden afterwards in every case; on any
            // failure the list keeps its previous contents.
            overlay.IsVisible = true;

            try
            {
                string sql = "select * from vw_Committee";

                HttpClient hc = new HttpClient();
                HttpResponseMessage res = await hc.GetAsync(InitData.URL + "sql?query=" + sql);
                string json = await res.Content.ReadAsStringAsync();

                List<ClsCommittee> rows = JsonConvert.DeserializeObject<List<ClsCommittee>>(json);

                ListViewData = new ObservableCollection<ClsCommittee>(rows);
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = string.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception)
            {
            }

            overlay.IsVisible = false;
        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell viewCell = (ViewCell)sender;

            if (viewCell.View != null)
            {
                // Only cells whose background is still Default get a colour, so a recycled view
                // that already has one keeps it and the flag is not toggled. Since isRowEven
                // starts false, the first three new cells are White, LightGray and White.
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                    {
                        viewCell.View.BackgroundColor = Color.LightGray;
                    }
                    else
                    {
                        viewCell.View.BackgroundColor = Color.White;
                    }
                    isRowEven = !isRowEven;
                }
            }
        }
    }
}
