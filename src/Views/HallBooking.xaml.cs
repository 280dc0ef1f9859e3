using MyResident.Model;
using MyResident.SQLite;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class HallBooking : ContentPage
    {
        SQLiteCommand sql_cmd;
        SQLite.SQLiteFunctions Functions = new SQLite.SQLiteFunctions();

        ListView ListDetail;
        StackLayout FloatingActionButton;
        ContentView overlay;
        ContentView AddEdit_Data;
        Label lblMemberName;
        Picker picEvents;
        DatePicker picFrom;
        DatePicker picTO;
        Switch SW_Agree;
        Button BtnSave;
        Button BtnClose;
        ContentView MembersSelection;
        SearchBar SearchMembers;
        ListView ListMemberMST;
        ContentView View_Data;
        Label ViewMemberName;
        Label ViewBlockNo;
        Label ViewContactNo;
        Label ViewEvents;
        Label ViewpicFrom;
        Label ViewpicTO;
        Label ViewConfirmBy;
        Label ViewConfirmDate;
        Button BtnViewClose;

        public HallBooking()
        {
            InitializeComponent();

        }

        private void InitializeComponent()
        {
            Title = "Hall Booking";

            // Booking list
            ListDetail = new ListView
            {
                HeightRequest = 150,
                Margin = new Thickness(5, 5, 5, 0),
                RowHeight = 35,
                IsPullToRefreshEnabled = true
            };
            ListDetail.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            ListDetail.ItemSelected += ListDetail_ItemSelected;
            ListDetail.Refreshing += ListDetail_Refreshing;

            var bookingHeader = new Grid();
            bookingHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bookingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.8, GridUnitType.Star) });
            bookingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bookingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.8, GridUnitType.Star) });
            bookingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            var bookingHeaderBack = new BoxView { BackgroundColor = Color.LightBlue };
            Grid.SetColumnSpan(bookingHeaderBack, 4);
            bookingHeader.Children.Add(bookingHeaderBack);
            bookingHeader.Children.Add(HeaderLabel("Date", 0, new Thickness(5, 0, 0, 0)));
            bookingHeader.Children.Add(HeaderLabel("Days", 1, new Thickness(0)));
            bookingHeader.Children.Add(HeaderLabel("Events", 2, new Thickness(0)));
            bookingHeader.Children.Add(HeaderLabel("Status", 3, new Thickness(0, 0, 20, 0)));
            ListDetail.Header = bookingHeader;

            var listStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);
            listStack.Children.Add(ListDetail);

            // Add button
            FloatingActionButton = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutFlags(FloatingActionButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(FloatingActionButton, new Rectangle(0.95, 1.75, 0.18, 0.5));
            var addButton = new Button
            {
                Image = "icon_add.png",
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            addButton.Clicked += FloatingActionButton_Clicked;
            FloatingActionButton.Children.Add(addButton);

            // Busy overlay
            var busyStack = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            busyStack.Children.Add(new ActivityIndicator { Color = Color.Blue, IsRunning = true });
            overlay = CreatePopup(busyStack);

            // Add booking popup
            var addStack = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = PopupWidth()
            };
            lblMemberName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = ResourceStyle("LabelTextStyle1")
            };
            addStack.Children.Add(lblMemberName);
            addStack.Children.Add(FieldLabel("Events"));
            picEvents = new Picker();
            picEvents.SetBinding(Picker.ItemsSourceProperty, "ClsEvents");
            picEvents.ItemDisplayBinding = new Binding("Events");
            addStack.Children.Add(picEvents);
            addStack.Children.Add(FieldLabel("From"));
            picFrom = new DatePicker { Format = "dd-MMM-yyyy" };
            picFrom.DateSelected += picFrom_DateSelected;
            addStack.Children.Add(picFrom);
            addStack.Children.Add(FieldLabel("To"));
            picTO = new DatePicker { Format = "dd-MMM-yyyy" };
            addStack.Children.Add(picTO);
            addStack.Children.Add(new Label
            {
                Text = "Contact Committee Members and payment within 3 days otherwise your block date for hall will be cancel",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10, 0, 0),
                TextColor = Color.Blue,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });

            var agreeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            agreeStack.Children.Add(new Label
            {
                Text = "I agree all terms and condition",
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            });
            SW_Agree = new Switch();
            SW_Agree.Toggled += SW_Agree_Toggled;
            agreeStack.Children.Add(SW_Agree);
            addStack.Children.Add(agreeStack);

            var addButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            BtnSave = new Button { Text = "Save" };
            BtnSave.Clicked += BtnSave_Clicked;
            addButtons.Children.Add(BtnSave);
            BtnClose = new Button { Text = "Close" };
            BtnClose.Clicked += BtnClose_Clicked;
            addButtons.Children.Add(BtnClose);
            addStack.Children.Add(addButtons);

            AddEdit_Data = CreatePopup(new ScrollView { Orientation = ScrollOrientation.Vertical, Content = addStack });

            // Member selection popup
            var memberStack = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                WidthRequest = PopupWidth()
            };
            SearchMembers = new SearchBar { Placeholder = "e.g. A4/17" };
            SearchMembers.TextChanged += SearchMembers_TextChanged;
            memberStack.Children.Add(SearchMembers);

            ListMemberMST = new ListView
            {
                HeightRequest = 200,
                Margin = new Thickness(5, 5, 5, 0),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            ListMemberMST.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            ListMemberMST.ItemSelected += ListMemberMST_ItemSelected;

            var memberHeader = new Grid();
            memberHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            memberHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            memberHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            var memberHeaderBack = new BoxView { BackgroundColor = Color.LightBlue };
            Grid.SetColumnSpan(memberHeaderBack, 2);
            memberHeader.Children.Add(memberHeaderBack);
            memberHeader.Children.Add(HeaderLabel("Block No", 0, new Thickness(5, 0, 0, 0)));
            memberHeader.Children.Add(HeaderLabel("Name", 1, new Thickness(0)));
            ListMemberMST.Header = memberHeader;
            memberStack.Children.Add(ListMemberMST);

            MembersSelection = CreatePopup(new ScrollView { Orientation = ScrollOrientation.Vertical, Content = memberStack });

            // Booking detail popup
            var viewStack = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = PopupWidth()
            };
            viewStack.Children.Add(FieldLabel("Booked By"));
            ViewMemberName = ValueLabel();
            viewStack.Children.Add(ViewMemberName);
            viewStack.Children.Add(FieldLabel("Block No"));
            ViewBlockNo = ValueLabel();
            viewStack.Children.Add(ViewBlockNo);
            viewStack.Children.Add(FieldLabel("Contact No"));
            ViewContactNo = ValueLabel();
            viewStack.Children.Add(ViewContactNo);
            viewStack.Children.Add(FieldLabel("Events"));
            ViewEvents = ValueLabel();
            viewStack.Children.Add(ViewEvents);
            viewStack.Children.Add(FieldLabel("From"));
            ViewpicFrom = ValueLabel();
            viewStack.Children.Add(ViewpicFrom);
            viewStack.Children.Add(FieldLabel("To"));
            ViewpicTO = ValueLabel();
            viewStack.Children.Add(ViewpicTO);
            viewStack.Children.Add(FieldLabel("Confirm By"));
            ViewConfirmBy = ValueLabel();
            viewStack.Children.Add(ViewConfirmBy);
            viewStack.Children.Add(FieldLabel("Date"));
            ViewConfirmDate = new Label();
            viewStack.Children.Add(ViewConfirmDate);

            var viewButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            BtnViewClose = new Button { Text = "Close" };
            BtnViewClose.Clicked += BtnViewClose_Clicked;
            viewButtons.Children.Add(BtnViewClose);
            viewStack.Children.Add(viewButtons);

            View_Data = CreatePopup(new ScrollView { Orientation = ScrollOrientation.Vertical, Content = viewStack });

            var root = new AbsoluteLayout();
            root.Children.Add(listStack);
            root.Children.Add(FloatingActionButton);
            root.Children.Add(overlay);
            root.Children.Add(AddEdit_Data);
            root.Children.Add(MembersSelection);
            root.Children.Add(View_Data);
            Content = root;
        }

        private static Style ResourceStyle(string key)
        {
            // The Resources indexer throws if the key is not in the application dictionary.
            return (Style)Application.Current.Resources[key];
        }

        private static double PopupWidth()
        {
            // OnPlatform converts implicitly to the value for the running platform. Platforms
            // other than iOS and Android get the default 0.
            return new OnPlatform<double> { iOS = 275, Android = 300 };
        }

        private static Label HeaderLabel(string text, int column, Thickness margin)
        {
            var label = new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                Margin = margin,
                Style = ResourceStyle("LabelTextStyle1")
            };
            Grid.SetColumn(label, column);
            return label;
        }

        private static Label FieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Start,
                Style = ResourceStyle("EntryLabel")
            };
        }

        private static Label ValueLabel()
        {
            return new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
        }

        /// <summary>
        /// Every popup covers the whole page with a semi-transparent grey backdrop, alpha 192 of
        /// 255, and starts hidden. The callers show and hide it by toggling IsVisible.
        /// </summary>
        private static ContentView CreatePopup(View content)
        {
            var popup = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                IsVisible = false,
                Content = content
            };
            AbsoluteLayout.SetLayoutBounds(popup, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popup, AbsoluteLayoutFlags.All);
            return popup;
        }

        public void viewHallBooking()
        {
            // Only bookings with Status 1 are listed.
            string SQL1 = "Select * from Hall_Booking WHERE Status = 1";
            SQLiteDataReader reader1 = Functions.DBQuery(SQL1);

            List<HallBook> memberlist = new List<HallBook>();

            while (reader1.Read())
            {
                HallBook user = new HallBook();

                // Convert.ToInt32 throws if an ID does not parse as an integer.
                user._id = Convert.ToInt32(reader1["ID"].ToString());
                user._BookName = reader1["Name"].ToString();
                user._Datefrom = reader1["BookDateFrom"].ToString();
                user._BlockNo = reader1["BlockNo"].ToString();
                user._Contact = reader1["ContactNo"].ToString();
                user._Event = reader1["Event"].ToString();
                // _Datefrom gets the same value that was assigned above.
                user._Datefrom = reader1["BookDateFrom"].ToString();
                user._BookDateTo = reader1["BookDateTo"].ToString();
                user._Name = reader1["Name"].ToString();
                user._selectmemblockNo = reader1["BlockNo"].ToString();
                user._selectmemberFullname = reader1["Name"].ToString();


                memberlist.Add(user);

            }

            ListDetail.ItemsSource = memberlist;

        }
        public void LoadMemberList()
        {
            Model.Members.lstmemberMST = new List<Members>();
            string filterText = SearchMembers.Text;

            string SQL1;
            // An empty or null search lists every member.
            if (string.IsNullOrEmpty(filterText))
                SQL1 = "Select * from Members";
            else
                SQL1 = "Select * from Members WHERE BlockNo like '%" + filterText.Replace("'", "''") + "%'";
           
            SQLiteDataReader reader = Functions.DBQuery(SQL1);

            Model.Members.lstmemberMST = new List<Members>();

            while (reader.Read())
            {
                Members user = new Members();
                user.blockno = reader["BlockNo"].ToString().Trim();
                user.nricdigit = reader["NRICDigit"].ToString().Trim();
                user.fullname = reader["FullName"].ToString().Trim();

               
                Model.Members.lstmemberMST.Add(user);

            }

            ListMemberMST.ItemsSource = Model.Members.lstmemberMST;

        }
        protected void loadAddEventTypes()
        {

            ClsEvents _cls = new ClsEvents();
            _cls._eventlist = new List<string>();

            string SQL1 = "Select * from Events";
            SQLiteDataReader reader = Functions.DBQuery(SQL1);

            while (reader.Read())
            {

                _cls._eventlist.Add(reader["EventType"].ToString());

            }


            picEvents.ItemsSource = _cls._eventlist;
        }

        Color _textcolor = Color.Black;
        private void getEvents(string propertyname)
        {
            if (propertyname == "Events")
            {
                picEvents.Title = "";
                picEvents.TextColor = _textcolor;
                // The handler is attached again on each "Events" change, so repeated changes can
                // stack subscriptions until Save removes one.
                PropertyChanged += HallBooking_PropertyChanged;
                SW_Agree.IsToggled = true;
            }
             ClsEvents.ClsRefreshPage(); ;
        }     
        private void HallBooking_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            getEvents(e.PropertyName);
        }
    
     
        /// <summary>
        /// Runs each time the page appears, so bookings and event types are re-read from the
        /// database.
        /// </summary>
        protected override void OnAppearing()
        {
           
            viewHallBooking();
            loadAddEventTypes();
        }
        private async void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // The one-second pause keeps the pull-to-refresh spinner visible before the reload.
            await System.Threading.Tasks.Task.Delay(1000);

            viewHallBooking();
            ListDetail.IsRefreshing = false;
        }
        private async void ListMemberMST_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null re-enters this handler with null, which returns here.
            if (e.SelectedItem == null)
                return;
            var selectedUser = (Members)e.SelectedItem;

            MembersSelection.IsVisible = false;
            string selectedMemberFullname = selectedUser.fullname;
            // Clearing the search text raises TextChanged, which reloads the member list. The list
            // is emptied afterwards, so it is left blank.
            SearchMembers.Text = "";
            ListMemberMST.ItemsSource = null;
            lblMemberName.Text = selectedMemberFullname;
            ((ListView)sender).SelectedItem = null;
        }
        private async void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            var selectedUser = (HallBook)e.SelectedItem;

            View_Data.IsVisible = true;
            string selectblockNo = selectedUser._BlockNo;
            string selectedname = selectedUser._Name;
            string selectedEvent = selectedUser._Event;
            string selectedDateFrom = selectedUser._Datefrom;
            string selectedDateTo = selectedUser._BookDateTo;
            ViewMemberName.Text = selectedname;
            ViewBlockNo.Text = selectblockNo;
            ViewEvents.Text = selectedEvent;
            ViewpicFrom.Text = selectedDateFrom;
            ViewpicTO.Text = selectedDateTo;
            ViewContactNo.Text = "";


            ViewConfirmBy.Text = "";
            ViewConfirmDate.Text = "";

            ((ListView)sender).SelectedItem = null;
        }

        protected void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = true;
            // Today is the earliest date either picker offers. The 30-day lead time is only
            // enforced when Save is pressed.
            picFrom.MinimumDate = DateTime.Now;
            picTO.MinimumDate = DateTime.Now;
            picFrom.Date = DateTime.Now;
            picTO.Date = DateTime.Now;

        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The busy overlay shows for one second before any validation, and it is hidden again
            // before the checks run.
            overlay.IsVisible = true;
            await System.Threading.Tasks.Task.Delay(1000);
            overlay.IsVisible = false;

            if (string.IsNullOrEmpty(lblMemberName.Text))
            {
                overlay.IsVisible = false;
                DisplayAlert("Hall Booking", "Please Select Block No" + "\n" + " & Name", "OK");
                return;
            }
            if (SW_Agree.IsToggled == false)
            {
                overlay.IsVisible = false;
                DisplayAlert("Hall Booking", "Please Agree all terms and condition", "OK");
                return;
            }

            // A clash is any existing booking where the new From or To falls inside it, or its own
            // From or To falls inside the new range. Together the four tests catch partial
            // overlaps and full containment either way. Each date is passed through yyyy-MM-dd and
            // parsed back, so the text placed in the SQL is that DateTime's default ToString
            // output.
            string SQL2 = string.Format("Select * from Hall_Booking where (('" + DateTime.Parse(picFrom.Date.ToString("yyyy-MM-dd")) + "' BETWEEN BookDateFrom and BookDateTo) Or " +
                      "('" + DateTime.Parse(picTO.Date.ToString("yyyy-MM-dd")) + "' BETWEEN BookDateFrom and BookDateTo) Or" +
                       " (BookDateFrom BETWEEN '" + DateTime.Parse(picFrom.Date.ToString("yyyy-MM-dd")) + "' and '" + DateTime.Parse(picTO.Date.ToString("yyyy-MM-dd")) + "') OR" +
                            "(BookDateTo BETWEEN '" + DateTime.Parse(picFrom.Date.ToString("yyyy-MM-dd")) + "' and '" + DateTime.Parse(picTO.Date.ToString("yyyy-MM-dd")) + "')) AND DateTime='Y'");



            SQLiteDataReader reader1 = Functions.DBQuery(SQL2);

            var i = 0;
            while (reader1.Read())
            {
                // i ends up holding column 0 of the last matching row, or 0 when nothing matches.
                // A positive value there is treated as a clash below.
                i = reader1.GetInt32(0);
            }


            // This order check runs after the clash query, so the query also runs for a reversed
            // range.
            if (picFrom.Date > picTO.Date)
            {
                DisplayAlert("Hall Booking", "From Date cannot be greater than To Date.", "OK");
                return;
            }

            if (i > 0)
            {
                overlay.IsVisible = false;
                DisplayAlert("", "Hall Booking Type has already been booked!", "OK"); return;
            }

            // Whole-day span between the pickers, e.g. From the 10th and To the 13th gives 3,
            // which is allowed. That booking covers four calendar days.
            var dateDifference = (DateTime.Parse(picTO.Date.ToString("yyyy-MM-dd")).Date - DateTime.Parse(picFrom.Date.ToString("yyyy-MM-dd")).Date).TotalDays;
            // Days from today to From. The test below rejects anything under 29, e.g. today the
            // 1st and From the 30th gives 29, which passes.
            var AvailableDays = (DateTime.Parse(picFrom.Date.ToString("yyyy-MM-dd")).Date - DateTime.Now.Date).TotalDays;

            if (dateDifference > 3)
            {
                overlay.IsVisible = false;
                DisplayAlert("Hall Booking", "Event Days cannot be more than 3 days!", "OK");
                return;
            }

            if (AvailableDays < 29)
            {
                overlay.IsVisible = false;
                DisplayAlert("Hall Booking", "This booking is not longer available due to event date is less than 30 days!", "OK");
                return;
            }


            // Detaches the handler that getEvents attaches, so page property changes stop
            // re-running getEvents.
            PropertyChanged -= HallBooking_PropertyChanged;
            var _id = Functions.GetID();
            ListDetail.IsRefreshing = true;
            await System.Threading.Tasks.Task.Delay(1000);
            ListDetail.IsRefreshing = false;
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }
        protected void clearvalues()
        {
            lblMemberName.Text = "";
            picEvents.SelectedIndex = -1;

        }
      
    

        protected void SearchMembers_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadMemberList();
        }

    
        private void BtnViewClose_Clicked(object sender, EventArgs e)
        {
            View_Data.IsVisible = false;
        }
    }
}
