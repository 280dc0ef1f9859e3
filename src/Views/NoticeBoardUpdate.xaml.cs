/*
 * Manages notice board entries: it loads every notice from the server, newest first, and lets the
 * user add, edit or delete one in an add/edit panel. Selecting a row copies it into the panel and
 * stores its id in mID, while the add button clears the panel and sets mID to 0. Saving first
 * checks the notice text length. AddUpdate then posts the fields to "NoticeBoard" and shows the
 * server's reply, and DeleteRecord posts a delete statement for mID. Both reload the list after a
 * successful request.
 */
using System;
using System.Net.Http;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MyResident.Views
{
    public partial class NoticeBoardUpdate : ContentPage
    {
        /// <summary>
        /// Id of the notice in the panel; 0 means a new notice, which also has the delete button
        /// hidden.
        /// </summary>
        int mID;
        private ObservableCollection<ClsNoticeBoardList> ListViewData;

        public NoticeBoardUpdate()
        {
            InitializeComponent();
            BindingContext = this; //very impotant for binding data not exit
            LoadData();
        }
        protected async void LoadData()
        {
            try
            {
                string sql = "select * from noticeboard order by noticedate desc";

                HttpClient hc = new HttpClient();
                // The statement is sent as the query parameter and the rows come back as JSON; the
                // status code is not checked here, unlike in the save path.
                var result = JsonConvert.DeserializeObject<List<ClsNoticeBoardList>>(await (await hc.GetAsync(InitData.URL + "sql?query=" + sql)).Content.ReadAsStringAsync());
                ListViewData = new ObservableCollection<ClsNoticeBoardList>(result);
                ListDetail.ItemsSource = ListViewData;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
        }
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Delete only applies to an existing notice, so it is shown on selection and
                // hidden again by BtnAdd_Clicked.
                BtnDelete.IsVisible = true;
                var Datas = (ClsNoticeBoardList)e.SelectedItem;
                mID = (int)Datas.id;
                onboard.Text = Datas.onboard;
                startdate.Date = Datas.noticedate;
                enddate.Date = Datas.enddate;

                AddEdit_Data.IsVisible = true;
                // Clearing inside the check lets the same notice be picked again; the resulting
                // null selection re-enters this handler and is skipped.
                ListDetail.SelectedItem = null;
            }
        }
        void Handle_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            LoadData();
            IsBusy = false;
        }
        void BtnAdd_Clicked(object sender, EventArgs e)
        {
            BtnDelete.IsVisible = false;
            mID = 0;
            onboard.Text = "";
            startdate.Date = System.DateTime.Today;
            enddate.Date = System.DateTime.Today;

            AddEdit_Data.IsVisible = true;
        }
        void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool HasError = false;
            // The text must be longer than 25 characters: 25 characters sets HasError, while 26
            // passes. Null text also fails.
            if (onboard.Text == null) HasError = true;
            else if (onboard.Text.Length <= 25) HasError = true;

            if (!HasError)
            {
                AddUpdate();
            }
            else
            {
                // The red background marks the error until Onboard_TextChanged restores the colors
                // on the next edit.
                onboard.BackgroundColor = Color.Red;
                onboard.TextColor = Color.White;
                onboard.Focus();
            }

        }
        void StartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Picking a start date copies it to the end date and sets the earliest end date to the
            // next day. For example, a start on the 10th gives a minimum end of the 11th.
            enddate.Date = startdate.Date;
            enddate.MinimumDate = startdate.Date.AddDays(1);
        }
        void Onboard_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Editor)sender;
            entry.BackgroundColor = Color.Transparent;
            entry.TextColor = Color.Black;
        }
        void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }
        void BtnDelete_Clicked(object sender, EventArgs e)
        {
            DeleteRecord();
        }
        private async void AddUpdate()
        {
            overlay.IsVisible = true;
            try
            {
                // Dates are sent as day-month-year strings with an abbreviated month name,
                // formatted in the current culture.
                var postData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("id", mID.ToString()),
                    new KeyValuePair<string, string>("noticedate", startdate.Date.ToString("dd-MMM-yyyy")),
                    new KeyValuePair<string, string>("onboard", onboard.Text),
                    new KeyValuePair<string, string>("enddate", enddate.Date.ToString("dd-MMM-yyyy"))
                });
                HttpClient hc = new HttpClient();
                // The server's reply text is kept and shown in the Information alert.
                var cReturn = await (await hc.PostAsync(InitData.URL + "NoticeBoard", postData)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                // LoadData is not awaited, so the reload can finish after the panel closes and the
                // alert appears.
                LoadData();

                overlay.IsVisible = false;
                AddEdit_Data.IsVisible = false;
                await DisplayAlert("Information", cReturn, "Ok");
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            // Also runs after the catch, so an error does not leave the overlay visible.
            overlay.IsVisible = false;
        }
        private async void DeleteRecord()
        {
            overlay.IsVisible = true;
            try
            {
                // The delete goes to the "sql" endpoint as a statement built from mID; no
                // confirmation comes before it.
                var postData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("sql", "delete from noticeboard where id=" + mID.ToString())
                });
                HttpClient hc = new HttpClient();
                (await hc.PostAsync(InitData.URL + "sql", postData)).EnsureSuccessStatusCode();

                LoadData();
                overlay.IsVisible = false;
                AddEdit_Data.IsVisible = false;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            overlay.IsVisible = false;
        }
    }
}
