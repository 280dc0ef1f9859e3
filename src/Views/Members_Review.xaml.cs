/*
 * Lists reviews fetched from the server, colors rows alternately as they appear, and lets the user
 * add a review or edit one they wrote in an add/edit panel. The constructor starts two async loads
 * that run on their own: the review list and the review-type choices for the picker. Selecting one
 * of your own rows or tapping the floating button fills the panel and sets mID. BtnSave_Clicked
 * then posts mID as "id", together with the member, type and text, and reloads the list
 * afterwards.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MyResident.Views
{
    public partial class Members_Review : ContentPage
    {
        /// <summary>
        /// Flips for each cell that gets colored, so rows alternate between white and light gray;
        /// LoadData resets it to false.
        /// </summary>
        bool isRowEven;
        private ObservableCollection<ClsReview> ListViewData;
        /// <summary>
        /// Id of the review in the panel; 0 marks a new review, as set by the floating button.
        /// </summary>
        int mID;

        public Members_Review()
        {
            InitializeComponent();
            BindingContext = this; //very impotant for binding data not exit

            LoadData();
            LoadPickerData();

            this.Appearing += _Appring;

            // The add button is shown when InitData.UserType is 0 or when InitData.LoginID equals
            // InitData.mLoginID; otherwise it keeps the visibility given in XAML.
            if (InitData.UserType == 0 || InitData.LoginID == InitData.mLoginID) FloatingActionButton.IsVisible = true;
        }
        void _Appring(object sender, EventArgs e)
        {
            Title = "Suggestion/Review";
        }
        void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            // Only cells still at Color.Default are colored, so a cell that appears again keeps
            // its first color and does not flip the toggle a second time.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven == true)
                {
                    viewCell.View.BackgroundColor = Color.LightGray; //Preferred alternate color
                }
                else
                {
                    viewCell.View.BackgroundColor = Color.White; //Desired cell color
                }
                isRowEven = !isRowEven;
            }
        }

        protected async void LoadData()
        {
            try
            {
                HttpClient hc = new HttpClient();
                // EnsureSuccessStatusCode throws on a non-success status, so the catch shows the
                // error alert and no error body is parsed.
                var result = JsonConvert.DeserializeObject<List<ClsReview>>(await (await hc.GetAsync(InitData.URL+"review")).EnsureSuccessStatusCode().Content.ReadAsStringAsync());

                ListViewData = new ObservableCollection<ClsReview>(result);
                // An empty result leaves the previously shown ItemsSource in place.
                if (ListViewData.Count > 0) ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }

            // Restarts the alternation from white for the next cells that appear.
            isRowEven = false;
        }
        private async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                HttpClient hc = new HttpClient();
                // This request has no status check, and the empty catch swallows any failure,
                // which leaves the picker without items.
                var result = JsonConvert.DeserializeObject<List<ClsCompType>>(await (await hc.GetAsync(InitData.URL + "review/GetReviewType")).Content.ReadAsStringAsync());
                ObservableCollection<ClsCompType> ListPickerData = new ObservableCollection<ClsCompType>(result);
                if (ListPickerData.Count > 0) picFor.ItemsSource = ListPickerData;
            }
            catch (Exception) { }

            overlay.IsVisible = false;
        }
        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var Datas = (ClsReview)e.SelectedItem;
                // Only reviews whose memberid equals InitData.LoginID open the panel; tapping
                // another member's review only clears the selection.
                if (Datas.memberid == InitData.LoginID)
                {
                    mID = (int)Datas.id;
                    review.Text = Datas.review;
                    // The picker is matched by text. IndexOf gives -1 when the type is not among
                    // Items, and that leaves the picker with no selection.
                    picFor.SelectedIndex = picFor.Items.IndexOf(Datas.review_type);
                    AddEdit_Data.IsVisible = true;
                }
            }
            // Clearing the selection lets the same row be tapped again; it also re-enters this
            // handler with a null item, which the check above skips.
            ListDetail.SelectedItem = null;
        }
        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            // mID 0 makes the post a new review, and the picker starts at its first type.
            mID = 0;
            picFor.SelectedIndex = 0;
            review.Text = "";

            AddEdit_Data.IsVisible = true;
        }
        void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                // Form fields posted to "review": id (0 for new or the edited review's id), the
                // logged-in member, the selected type's text and the review text.
                var postData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("id", mID.ToString()),
                    new KeyValuePair<string, string>("memberid", InitData.LoginID.ToString()),
                    new KeyValuePair<string, string>("review_type", picFor.Items[picFor.SelectedIndex]),
                    new KeyValuePair<string, string>("review", review.Text)
                });
                HttpClient hc = new HttpClient();
                await (await hc.PostAsync(InitData.URL+"review", postData)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }

            overlay.IsVisible = false;
            // The reload runs after both success and failure, so the list shows what the server
            // holds.
            LoadData();
        }
    }
}
