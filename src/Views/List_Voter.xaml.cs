/*
 * Lists voters from a stored procedure and lets the user record each voter's serial number and
 * then mark them as having voted. Tapping a row with no serial opens the serial form, and tapping
 * one that has a serial opens the voting panel. Both panels share the VoterSrNo entry and the
 * mSubID field, which the save handlers read. Each save sends a statement to the sql endpoint and
 * reloads the list. User type 0 also gets a Voter Info context action that reopens the serial form
 * for any row.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class List_Voter : ContentPage
    {

		/// <summary>
		/// Unfiltered result of the last load. It stays null until the first load, which the search
		/// handler checks.
		/// </summary>
		private ObservableCollection<ClsVoterList> ListViewData;
        /// <summary>
        /// subid of the row last tapped or chosen from the context menu. Both save handlers send
        /// it.
        /// </summary>
        int mSubID=0;
		bool isRowEven;

        public List_Voter()
        {
            InitializeComponent();
            BindingContext = this;
			LoadData();
        }

        private void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ClsVoterList item = (ClsVoterList)e.SelectedItem;
				mSubID = (int)item.subid;
                // A serial of 0 means none is recorded yet, so the serial form opens empty.
                // Otherwise the voting panel opens, with the serial copied into VoterSrNo for
                // BtnVotingSave to read.
                if(item.votersrno==0)
                {
					lblMemberName.Text=item.membername;
					lblVoterID.Text=string.Format("EPIC ID : {0}",item.voterid);
					if(item.votersrno!=0)
					{
						VoterSrNo.Text=item.votersrno.ToString();
					}
					else
					{
						VoterSrNo.Text="";
					}
					VoterSrNo.Focus();
					AddEdit_Voter_Data.IsVisible = true;
				}
				else
				{
					lblVotingMemberName.Text=string.Format("Name : {0}", item.membername);
					lblVotingVoterID.Text=string.Format("EPIC ID : {0}", item.voterid);
					lblVotingVoterSrNo.Text=string.Format("Sr. No. : {0}", item.votersrno);
					VoterSrNo.Text=item.votersrno.ToString();
					Voting.IsVisible = true;
				}
            }
            // Clearing the selection lets the same row be tapped again. The null-item event this
            // raises is ignored by the check above.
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
				// Only the procedure name is sent as the query. Unlike the save handlers, this
				// request does not check the HTTP status.
				string sql=@"sp_getVoterList";
                HttpClient client = new HttpClient();
                var response = await client.GetAsync(InitData.URL+ "sql?query=" + sql);
                var res = await response.Content.ReadAsStringAsync();
				List<ClsVoterList> post = JsonConvert.DeserializeObject<List<ClsVoterList>>(res);
				
				ListViewData = new ObservableCollection<ClsVoterList>(post);
                // An empty result still replaces the list, and the count label then shows 0.
                ListDetail.ItemsSource = ListViewData;
				RecordCount.Text = string.Format("Record(s) {0}", ListViewData.Count());
            }
            catch (Exception exception)
            {
                await DisplayAlert("Error", exception.Message, "Ok");
            }
			overlay.IsVisible = false;
        }
        void Cell_Appearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            // Stripes follow the order in which cells appear. Cells that are already coloured keep
            // their colour and do not flip the flag.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Xamarin.Forms.Color.Default)
            {
                viewCell.View.BackgroundColor = isRowEven ? Color.LightGray : Color.White;
                isRowEven = !isRowEven;
            }
        }
		
		void SearchinListView_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (ListViewData == null) return;
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				ListDetail.ItemsSource = ListViewData;
				RecordCount.Text= string.Format("Record(s) {0}", ListViewData.Count());
				
			}
			else
			{
				// Block number and member name are matched case-insensitively. voterid is compared
				// as stored against the upper-cased text.
				var res=ListViewData.Where(x => x.blockno.ToUpper().Contains(e.NewTextValue.ToUpper())
				                           || x.membername.ToUpper().Contains(e.NewTextValue.ToUpper())
				                           || x.voterid.Contains(e.NewTextValue.ToUpper())
				                          );
				// res is a deferred query, evaluated again by Count and by the list.
				ListDetail.ItemsSource = res;
				RecordCount.Text= string.Format("Record(s) {0}", res.Count());
			}
		}
        /// <summary>
        /// Runs for each cell whose binding changes. The early return tests the page's
        /// BindingContext, which the constructor sets to the page itself. ContextActions is cleared
        /// first so that a recycled cell does not collect duplicate items, or keep the item when
        /// its new row does not qualify.
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
		{
			base.OnBindingContextChanged();
			if (BindingContext == null)
			{
				return;
			}
			var viewCell = (ViewCell)sender;
				
			var voter = viewCell.BindingContext as ClsVoterList;
			viewCell.ContextActions.Clear();
			if (voter != null && InitData.UserType==0)
			{
				var menuItem = new MenuItem { Text = "Voter Info", IsDestructive = true };
				menuItem.Clicked += MenuItem_VoterInfo_Clicked;
				// The row object is passed as CommandParameter so the click handler knows which
				// voter was chosen.
				menuItem.CommandParameter = viewCell.BindingContext;
				viewCell.ContextActions.Add(menuItem);
			}
		}
		/// <summary>
		/// Opens the serial form for any row, prefilled with the current serial when one exists.
		/// </summary>
		void MenuItem_VoterInfo_Clicked(object sender, EventArgs e)
		{
			ClsVoterList item = (ClsVoterList)((MenuItem)sender).CommandParameter;
			mSubID=(int)item.subid;
			lblMemberName.Text=item.membername;
			lblVoterID.Text=string.Format("EPIC ID : {0}",item.voterid);
			if(item.votersrno!=0)
			{
				VoterSrNo.Text=item.votersrno.ToString();
			}
			else
			{
				VoterSrNo.Text="";
			}
			VoterSrNo.Focus();
			AddEdit_Voter_Data.IsVisible = true;
		}

		private async void BtnSave_Voter_Clicked(object sender, EventArgs e)
		{
			overlay.IsVisible = true;
			try
			{
				int srNo;
				// Input that is not a number fails TryParse, so nothing is sent and the form stays
				// open.
				if(int.TryParse(VoterSrNo.Text, out srNo))
				{
					// The parsed integer and mSubID are joined into an update statement, which is
					// sent as the query parameter of a GET.
					string sql=@"Update SubMember set VoterSrno=" + srNo.ToString()
									+" where subid=" + mSubID.ToString();
					HttpClient client = new HttpClient();
					var response = await client.GetAsync(InitData.URL+ "sql?query=" + sql);
					response.EnsureSuccessStatusCode();
					// The reload starts without being awaited. The form closes once the update
					// request has succeeded.
					LoadData();

					AddEdit_Voter_Data.IsVisible = false;
				}
			}
			catch (Exception exp)
			{
				await DisplayAlert("Error", exp.Message, "Ok");
			}
			overlay.IsVisible = false;
	
		}

		private void BtnClose_Voter_Clicked(object sender, EventArgs e)
		{
			AddEdit_Voter_Data.IsVisible = false;
		}

		private async void BtnVotingSave_Clicked(object sender, EventArgs e)
		{
			overlay.IsVisible = true;
			// With the switch off, the handler only hides the overlay and the voting panel stays
			// open.
			if(sw_voting.IsToggled)
			{
				try
				{
					int srNo;
					if(int.TryParse(VoterSrNo.Text, out srNo))
					{
						// Records the vote as a row holding subid, the serial and the logged-in
						// user's ID.
						string sql=@"insert into votingdata (subid, votersrno, generateby) values("
							+ mSubID.ToString() + "," + srNo.ToString() + ","
							+ InitData.LoginID.ToString() + ")" ;
						HttpClient client = new HttpClient();
						var response = await client.GetAsync(InitData.URL+ "sql?query=" + sql);
						response.EnsureSuccessStatusCode();
						LoadData();

						Voting.IsVisible = false;
					}
				}
				catch (Exception exp)
				{
					await DisplayAlert("Error", exp.Message, "Ok");
				}
			}
			overlay.IsVisible = false;
		}

		private void BtnVotingClose_Clicked(object sender, EventArgs e)
		{
			Voting.IsVisible = false;
		}
	}

}
