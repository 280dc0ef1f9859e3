/*
 * A Xamarin.Forms page that lists mobile users fetched from the server and lets one row's user
 * type be changed through a picker. The constructor starts the list and picker loads without
 * awaiting them. Selecting a row stores the member ID in mID, preselects the picker and shows the
 * edit panel. Save posts the update and then reloads the list.
 */
using System;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MyResident.Views
{

	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class List_ActiveUsers : ContentPage
	{
		int mID;
        ObservableCollection<ClsActiveUsers> ListViewData;
        ObservableCollection<ClsUserType> PickerUserType;
        bool isRowEven;
        public List_ActiveUsers ()
		{
			InitializeComponent();
			BindingContext = this;

			// Both loads are async void, so they run side by side and the constructor returns
			// before any data arrives.
			LoadData();
			LoadPickerData();
		}

		private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				var displaydata = (ClsActiveUsers)e.SelectedItem;

				if (displaydata.usertype != 0)
				{
					mID = (int)displaydata.memberid;
					// Picker position is the user type minus one, so user type 3 selects the third
					// entry; rows with type 0 never open the editor.
					picType.SelectedIndex = (int)displaydata.usertype - 1;

					AddEdit_Data.IsVisible = true;
				}
				
				// Clearing the selection lets a tap on the same row raise this event again.
				ListDetail.SelectedItem = null;
			}
		}

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            IsBusy = true;
            // LoadData is not awaited, so IsBusy goes back to false as soon as the request has
            // started.
            LoadData();
            IsBusy = false;
        }

		void BtnSave_Clicked(object sender, EventArgs e)
		{
			AddUpdateData();
		}

		void BtnClose_Clicked(object sender, EventArgs e)
		{

			AddEdit_Data.IsVisible = false;
		}


        protected async void LoadData()
        {
            try
            {

                string strsql = "sp_list_mobileuser";

                var client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql?query=" + strsql);
                var contents = await response.Content.ReadAsStringAsync();
                var parsedata = JsonConvert.DeserializeObject<List<ClsActiveUsers>>(contents);

               ListViewData = new ObservableCollection<ClsActiveUsers>(parsedata);

                // On an empty result, ItemsSource and the record count keep their previous values.
                if (ListViewData.Count > 0)
                {
                    ListDetail.ItemsSource = ListViewData;
					RowCounts.Text =  string.Format("Record(s) {0}" , ListViewData.Count());
                }                

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }


		private void Cell_Appearing (object sender, EventArgs e)
        {
            var view = (ViewCell)sender;
            // Only cells still at the default colour get painted, so a cell that appears again
            // keeps its colour, and the alternation follows the order cells appear in, not their
            // row index.
            if (view.View != null && view.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    view.View.BackgroundColor = Color.LightGray;
                }
                else
                {
                    view.View.BackgroundColor = Color.White;
                }
                this.isRowEven = !this.isRowEven;
            }

        }

		async void LoadPickerData()
		{

			overlay.IsVisible = true;
			try
			{

				string strsql = "select * from vw_list_usertypes";

				var client = new HttpClient();
				var response = await client.GetAsync(InitData.URL + "sql?query=" + strsql);
				var contents = await response.Content.ReadAsStringAsync();
				var parsedata = JsonConvert.DeserializeObject<List<ClsUserType>>(contents);

				PickerUserType = new ObservableCollection<ClsUserType>(parsedata);

				if (PickerUserType.Count > 0)
				{
					picType.ItemsSource = PickerUserType;
				}

			}
			catch (Exception)
			{
			}


			overlay.IsVisible = false;

		}

		protected async void AddUpdateData()
        {
            try
            {
                // Maps the picker's displayed text back to its type ID; with no selection the
                // index is -1, and the exception goes to the catch below.
                int usertype = (int)PickerUserType.Where(x => x.mField.Equals  (picType.Items[picType.SelectedIndex])).FirstOrDefault().ID;
                
				overlay.IsVisible = true;
                var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("sql", "update membermst set usertype=" + usertype.ToString() + " where memberid=" + mID.ToString() )
                    };

                var content = new FormUrlEncodedContent(values);
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "sql", content);
                // A non-success status throws, so the catch hides the overlay and shows the
                // message.
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
				// The reload is not awaited, so the success alert can appear before the list
				// refreshes.
				LoadData();

                overlay.IsVisible = false;
				AddEdit_Data.IsVisible = false;
                await DisplayAlert("Title", "Save Success ... !", "Ok");

            }
            catch (Exception ex)
            {

                IsBusy = false;
                overlay.IsVisible = false;
                await DisplayAlert("Error", ex.Message, "Ok");

            }

        }


	}
}
