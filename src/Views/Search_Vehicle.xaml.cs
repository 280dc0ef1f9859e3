/*
 * A searchable vehicle list page. LoadData fetches every vehicle row from the server's
 * GetSearchVehicle query into ListViewData. Once at least three characters are typed,
 * SearchinListView_TextChanged filters that cached list and groups the matches by member into
 * mListViewData for display. After each load the list is empty until a search is entered.
 * Selecting a row opens TripEntry for certain user types, and Cell_Appearing shades rows
 * alternately.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;

namespace MyResident.Views
{
    public partial class Search_Vehicle : ContentPage
    {
        /// <summary>
        /// Holds the full unfiltered result of the last successful load; it stays null until the
        /// first load completes, which the search handler checks for.
        /// </summary>
        ObservableCollection<ClsVehicleList> ListViewData;
        /// <summary>
        /// Grouped search results bound to the list view, one group per member ID, rebuilt on each
        /// qualifying search.
        /// </summary>
        ObservableCollection<ClsVehicleListGroup> mListViewData = new ObservableCollection<ClsVehicleListGroup>();
        /// <summary>
        /// Flipped for each newly shaded cell, so consecutive newly shown cells alternate between
        /// light gray and white.
        /// </summary>
        bool isRowEven;

        public Search_Vehicle()
        {
            InitializeComponent();
            BindingContext = this;

            // Data is loaded here and again on every Appearing, so returning from TripEntry
            // reloads the cache.
            this.Appearing += _Appring;
            if (Device.RuntimePlatform == Device.Android)
            {
                SearchinListView.HeightRequest = 40;
            }

            LoadData();
        }
        void _Appring(object sender, EventArgs e)
        {
            LoadData();
        }
        void ToolBarRefresh_Clicked(object sender, EventArgs e)
        {
            LoadData();
        }

        async void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                if (InitData.UserType == 0 || InitData.UserType == 8 || InitData.UserType == 10)
                {
                    var p = (ClsVehicleList)e.SelectedItem;
                    await Navigation.PushAsync(new TripEntry(p.tracktype, (int)p.vehicleid, p.vehicleno, p.blockno, p.membername, p.move_reason));
                }
            }
            // Clearing the selection lets the same row be tapped again; the null selection event
            // this raises is skipped by the check above.
            ListDetail.SelectedItem = null;
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            // LoadData is async void and not awaited, so IsBusy goes back to false as soon as the
            // request starts.
            IsBusy = false;
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;
            mListViewData.Clear();
            try
            {

                HttpClient httpclient = new HttpClient();
                var Posturi = InitData.URL + "sql?query=GetSearchVehicle" ;
                var response = await httpclient.GetAsync(Posturi);
                response.EnsureSuccessStatusCode();
                string json = await response.Content.ReadAsStringAsync();

                List<ClsVehicleList> rows = JsonConvert.DeserializeObject<List<ClsVehicleList>>(json);
                // Only the cache is replaced; the list source is cleared, so earlier search
                // results disappear until the user types again.
                ListViewData = new ObservableCollection<ClsVehicleList>(rows);
                ListDetail.ItemsSource = null;
            }
            catch (Exception ex)
            {
                // A network, status or JSON failure leaves the previous cache in place and shows
                // the exception message.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            overlay.IsVisible = false;
        }

        void Cell_Appearing(object sender, EventArgs e)
        {
            ViewCell vCell = (ViewCell)sender;
            // Only cells still at the default background are colored, so a reused cell keeps its
            // first shade and does not flip the toggle again.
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

        void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
        {

            int Scount = 0;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                mListViewData.Clear();
                ListDetail.ItemsSource = null;
                Scount = 0;
            }
            else
            {

                // With fewer than three characters, or before any data has loaded, the list is
                // emptied; for example "AB" shows Record(s) 0.
                if (e.NewTextValue.Length >= 3 && ListViewData != null)
                {
                    // Block number is matched against the upper-cased text without upper-casing
                    // the field. Member name and vehicle number match case-insensitively anywhere,
                    // and track type matches only as a prefix.
                    var queryresult = ListViewData.Where(x => x.blockno.Contains(e.NewTextValue.ToUpper()) || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper())
                    || x.vehicleno.ToUpper().Contains(e.NewTextValue.ToUpper()) || x.tracktype.ToUpper().StartsWith(e.NewTextValue.ToUpper()));

                    mListViewData.Clear();

                    foreach (var details in queryresult)
                    {
                       // A group is created the first time a member ID appears, using that row's
                       // block, name and member count; later rows with the same ID join it.
                       if (!(mListViewData.Any(X => X.MemberID == details.memberid)))
                        {
                            mListViewData.Add(new ClsVehicleListGroup(details.memberid, details.blockno, details.membername, details.counts_member));
                        }
                        mListViewData.Single(X => X.MemberID == details.memberid).Add(details);
                    }

                    ListDetail.ItemsSource = mListViewData;
                    // Count re-runs the filter and totals vehicle rows, not member groups.
                    Scount = queryresult.Count();
                }
                else
                {
                    ListDetail.ItemsSource = null;
                    Scount = 0;
                }
            }

            RowCounts.Text = string.Format("Record(s) {0}", Scount);

        }
    }
}
