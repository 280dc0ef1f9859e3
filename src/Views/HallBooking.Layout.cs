/*
 * Builds the Hall Booking page's whole layout in code rather than XAML. A pull-to-refresh booking
 * list with a four-column header fills the page. A hidden add button and four hidden full-page
 * popups lie over it in one AbsoluteLayout: the busy spinner, the add-booking form, member search
 * and booking details. Each popup is a grey ContentView that is shown or hidden through IsVisible.
 * The list refresh bindings read "IsBusy" and the events picker reads "ClsEvents" from the page's
 * binding context. Control events are wired here to handlers of the same partial class.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class HallBooking : ContentPage
    {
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

        /// <summary>
        /// Children added later to the root AbsoluteLayout are drawn above earlier ones. View_Data
        /// therefore lies over MembersSelection, which lies over AddEdit_Data, the busy overlay,
        /// the add button and the list, in that order.
        /// </summary>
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
            ListDetail.ItemTemplate = CreateBookingTemplate();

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
            ListMemberMST.ItemTemplate = CreateMemberTemplate();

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
            // The cast needs Application.Current to be set and the key to exist in the
            // application's resources. A missing key makes the ResourceDictionary indexer throw,
            // which would stop the page from being built.
            return (Style)Application.Current.Resources[key];
        }

        private static double PopupWidth()
        {
            // The implicit conversion of OnPlatform picks the value for the running platform: 275
            // on iOS, 300 on Android.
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
            // Only the column is set, so every header label sits in row 0, the grid's single Auto
            // row, over the BoxView that spans all columns.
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

        private static ContentView CreatePopup(View content)
        {
            // The bounds (0, 0, 1, 1) with All flags are proportional, so the popup covers the
            // whole page. Its grey background at alpha 192 dims whatever lies beneath while the
            // centred content stack is shown.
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
    }
}
