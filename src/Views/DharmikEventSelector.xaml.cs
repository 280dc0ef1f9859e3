/*
 * Lists festival events fetched from a web endpoint each time the page appears or the list is
 * refreshed. Tapping a row opens an income or an expense page depending on the row's id range.
 * Rows get alternating background colours in Cell_Appearing, which uses the shared isRowEven
 * toggle that each load resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;

namespace MyResident.Views
{
		public partial class DharmikEventSelector : ContentPage
	{
		ObservableCollection<ClsSelectionList> ListViewData;
		private int rID;
		private bool isRowEven;

		public DharmikEventSelector()
		{
			InitializeComponent();
			this.Appearing += _Appring;
		}

		private void _Appring(object sender, EventArgs e)
		{
			Title="Festival Income/Exp.";
			LoadData();
		}

		void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{

			if(e.SelectedItem != null)
			{
				var res = (ClsSelectionList)e.SelectedItem;
				rID = (int)res.id;
				// The title is cleared before navigating; _Appring sets it again when the page
				// reappears.
				this.Title="";

			    // Ids up to 10 open EventFundCollection and ids 11 to 20 open Events_Expenses, so
			    // id 12 opens expenses and ids above 20 open nothing.
			    if (rID <= 10)
			    {
			        Navigation.PushAsync(new EventFundCollection((int) res.id, res.eventname, res.alias,
			            (int) res.usertype, (int) res.eventsid));
			    }
			    if (rID > 10 && rID <= 20)
			    {
                    Navigation.PushAsync(new Events_Expenses((int) res.id, res.eventname, res.alias,
                        (int) res.usertype, (int) res.eventsid));
                }



			}

			// Clearing the selection lets the same row be tapped again; the ItemSelected event
			// this fires carries a null item, which the check above ignores.
			ListDetail.SelectedItem = null;

		}

		private void ListDetail_Refreshing(object sender, EventArgs e)
		{
			IsBusy = true;
			LoadData();
			IsBusy = false;

		}

		protected async void LoadData()
		{
			overlay.IsVisible = true;

			try
			{
				string qry = "select * from vw_list_dharmikevents";

				var httpClient = new HttpClient();

				// The body is read as a JSON array of ClsSelectionList rows.
				var response = await httpClient.GetAsync(InitData.URL+ "sql?" + "query=" + qry);
				String apiResponse = await response.Content.ReadAsStringAsync();


				var modelQuery = JsonConvert.DeserializeObject<List<ClsSelectionList>>(apiResponse);


				ListViewData = new ObservableCollection<ClsSelectionList>(modelQuery);

				ListDetail.ItemsSource = ListViewData;
			}
			catch (Exception ex)
			{
				// Network or parsing failures show the message in an alert and leave the previous
				// list in place.
				await DisplayAlert("Error", ex.Message, "Ok");
			}

			// Resetting the toggle makes the first newly appearing cell white.
			isRowEven = false;

			overlay.IsVisible = false;
		}

		void Cell_Appearing(object sender, EventArgs e)
		{
			var viewCell = (ViewCell)sender;
			if (viewCell.View != null)
			{
				// Only cells still at the default colour are painted and flip the toggle, so the
				// rows alternate white and #d5e8fb.
				if (viewCell.View.BackgroundColor == Color.Default)
				{
					if (isRowEven)
					{
						viewCell.View.BackgroundColor = Color.FromHex("#d5e8fb");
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
