/*
 * Shows the collection receipts for one row of a festival and, for one alias only, a per-row
 * analysis list. The constructor stores the row and alias, sets the title and starts LoadData, and
 * pull-to-refresh calls LoadData again. LoadData posts two SQL strings as the form field "sql" to
 * the server's "sql" endpoint, turns each JSON reply into a list and binds it to its list view.
 * Cell_Appearing stripes the rows with the shared isRowEven flag, which LoadData resets after each
 * load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FestivalRowDetails : ContentPage
    {
        /// <summary>
        /// Receipt rows bound to ListDetail; a new collection replaces it on every load.
        /// </summary>
        ObservableCollection<ClsEventsCollectionList> ListViewData;
        /// <summary>
        /// Stripe toggle shared by every cell-appearing event; false means the next uncoloured cell
        /// is painted white.
        /// </summary>
        bool isRowEven;
        string _alias;
        string _rowno;

        public FestivalRowDetails(string rowno, string alias)
        {
            InitializeComponent();
            this.BindingContext = this;

            _rowno = rowno;
            _alias = alias;
            ListAnalysis.IsVisible = false;

            // The comparison is exact and case-sensitive, so any other spelling of the alias keeps
            // the analysis list hidden.
            if (_alias == "Patotsav")
            {
                ListAnalysis.IsVisible = true;
            }

            Title = "Details for : " + _rowno + " row";
            LoadData();
        }

        private void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadData returns at its first await, so IsBusy is cleared at once; the overlay is
            // what stays visible while the data loads.
            this.IsBusy = true;
            LoadData();
            this.IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;

            try
            {
                // Single quotes are doubled so they stay inside the SQL literals; the alias is a
                // LIKE prefix, so "AB" also matches "ABC".
                string _sqlstr = string.Format("select * from vw_function_receipt where funcname like '{0}%' and rowno='{1}' order by blockid", (_alias ?? "").Replace("'", "''"), (_rowno ?? "").Replace("'", "''"));

                var formContent = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("sql", _sqlstr),
                });

                HttpClient client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", formContent);
                string allresults = await response.Content.ReadAsStringAsync();
                // A reply that is not a JSON array of these records throws here; a JSON null makes
                // the collection constructor throw; both go to the alert.
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClsEventsCollectionList>>(allresults);

                ListViewData = new ObservableCollection<ClsEventsCollectionList>(data);
                ListDetail.ItemsSource = ListViewData;
                RecordCount.Text = String.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception ex)
            {
                // After a failure the list keeps its old items, and the analysis query below still
                // runs.
                await DisplayAlert("Error", ex.Message, "Ok");
            }


            try
            {
                string _sqlstr2 = string.Format("select * from vw_events_rowanalysis where funcname like '{0}%' and rowno='{1}'", (_alias ?? "").Replace("'", "''"), (_rowno ?? "").Replace("'", "''"));

                var formContent = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("sql", _sqlstr2),
                });

                HttpClient client = new HttpClient();

                var response = await client.PostAsync(InitData.URL + "sql", formContent);
                string allresults = await response.Content.ReadAsStringAsync();
                // Any failure in this second query is ignored and leaves the previous analysis
                // items in place.
                var data = new ObservableCollection<ClsFesticalAnalysis>
                    (Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClsFesticalAnalysis>>(allresults));
                ListAnalysis.ItemsSource = data;
            }
            catch (Exception)
            {

            }

            // Resetting here makes the cells of the next load start white again.
            isRowEven = false;
            overlay.IsVisible = false;

        }

        private void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell vc = (ViewCell)sender;

            // Only cells still at the default background are painted, so an already coloured view
            // keeps its colour and does not flip the toggle.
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


    }
}
