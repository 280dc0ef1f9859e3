/*
 * Builds the dashboard side menu. The constructor shows the user name from InitData and binds a
 * private view model. That view model fills MenuItems once, at construction, using InitData
 * feature flags and UserType. The XAML list is exposed through the public ListView field so a host
 * page can react to selections. Each entry carries the page type to open, so InitData must be
 * populated before this page is created.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyResident.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashBoardMaster : ContentPage
	{
		public ListView ListView;

	    public DashBoardMaster()

        {
            InitializeComponent();
            UserName.Text = InitData.UserName;
			// XAML bindings to MenuItems resolve against this view model, so it must be set after
			// InitializeComponent has created the named controls.
			this.BindingContext	= new DashBoardMasterViewModel();
			// The field stays null until the constructor runs; outside code reaches the named list
			// through it.
			ListView = MenuItemsListView;
		}

	    private class DashBoardMasterViewModel : INotifyPropertyChanged
		{
			public ObservableCollection<DashBoardMenuItem> MenuItems { get; set; }

			public DashBoardMasterViewModel()
			{
				// Home sets no TargetType, so it keeps the DashBoardMenuItem constructor default,
				// DashBoardDetail.
				MenuItems = new ObservableCollection<DashBoardMenuItem>( new[]
				{
					 new DashBoardMenuItem { Id = 0, Title = "Home",  }
				});

				// Add order is the menu order, and skipped items leave no gap; with hall booking
				// off, Complaint becomes the second entry.
				if(InitData.hallbooking_enable == true)
				{
					MenuItems.Add(new DashBoardMenuItem { Id = 1, Title = "Hall Booking", TargetType = typeof(HallBooking) });
				}

				if(InitData.complaint_enable == true)
				{
					MenuItems.Add(new DashBoardMenuItem { Id = 2, Title = "Complaint", TargetType = typeof(ComplaintBook) });
				}

				MenuItems.Add(new DashBoardMenuItem { Id = 3, Title = "Phone Book", TargetType = typeof(PhoneBook) });

				MenuItems.Add(new DashBoardMenuItem { Id = 4, Title = "Vehicle In/Out", TargetType = typeof(VehicleInfo) });
                MenuItems.Add(new DashBoardMenuItem { Id = 4, Title = "Search Vehicle", TargetType = typeof(Search_Vehicle) });

                MenuItems.Add(new DashBoardMenuItem { Id = 5, Title = "Block Master", TargetType = typeof(BlockMaster) });


				// Shown when the flag is on or for UserType 0 or 8; UserType 8 sees it even with
				// the flag false.
				if(InitData.maintenance_enable == true || InitData.UserType == 0  || InitData.UserType == 8)
				{
					MenuItems.Add(new DashBoardMenuItem { Id = 6, Title = "Maintenance Funds", TargetType = typeof(MaintenanceSelector) });
				}

				MenuItems.Add(new DashBoardMenuItem { Id = 7, Title = "Festival Income/Exp.", TargetType = typeof(DharmikEventSelector) });


				// UserType 0 gets all role-based entries, 8 gets all but Voter List and Active
				// Users, and 5 gets only Voter List among them.
				if(InitData.UserType == 0 ||  InitData.UserType == 8 )
				{
					MenuItems.Add(new DashBoardMenuItem { Id = 8, Title = "Search Person", TargetType = typeof(List_Persons) });
				    MenuItems.Add(new DashBoardMenuItem { Id = 9, Title = "Notice Board", TargetType = typeof(NoticeBoardUpdate) });
				}

				if(InitData.UserType == 0 || InitData.UserType == 5)
				{
				    MenuItems.Add(new DashBoardMenuItem { Id = 10, Title = "Voter List", TargetType = typeof(List_Voter) });
				}
                if (InitData.UserType == 0 || InitData.UserType == 8)
                {
                    // List position, not Id, sets where the entry appears, so Id 15 shows above Id
                    // 11.
                    MenuItems.Add(new DashBoardMenuItem { Id = 15, Title = "User Rights", TargetType = typeof(UserRights) });
                }
                if (InitData.UserType == 0 )
                {
                    MenuItems.Add(new DashBoardMenuItem { Id = 11, Title = "Active Users", TargetType = typeof(List_ActiveUsers) });
                }


				MenuItems.Add(new DashBoardMenuItem { Id = 13, Title = "Summary", TargetType = typeof(Summary) });

			    MenuItems.Add(new DashBoardMenuItem {Id = 14, Title = "WhatsApp Msg", TargetType = typeof(WhatsAppMsg)});
			}
			

			#region INotifyPropertyChanged Implementation
			public event PropertyChangedEventHandler PropertyChanged;
			/// <summary>
			/// Raises PropertyChanged with the calling member's name and returns early when nothing
			/// is subscribed.
			/// </summary>
			void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
			{
				if (PropertyChanged == null)
					return;

				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			#endregion
		}
	}
}
