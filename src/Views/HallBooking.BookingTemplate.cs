/*
 * Builds the row template for a hall-booking list: each row is a ViewCell holding a one-row,
 * four-column grid of labels bound to start date, day count, event name and booking status.
 * Cell_Appearing is attached to every cell. FindStyle looks up label styles by key, checking page
 * resources before application resources, so a page entry overrides an app-wide one.
 */
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class HallBooking : ContentPage
    {
        private DataTemplate CreateBookingTemplate()
        {
            // The factory runs once per cell the list creates, so each cell gets its own grid,
            // labels and Appearing subscription.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                cell.Appearing += Cell_Appearing;

                var grid = new Grid { VerticalOptions = LayoutOptions.Center };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
                // Star widths share the row proportionally: 10.1 stars in total give the date
                // column about 28%, days 10%, event 38% and status 25%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

                var lblEventStart = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1"),
                    VerticalOptions = LayoutOptions.Center
                };
                // The format gives a two-digit day, abbreviated month name and four-digit year,
                // using the current culture.
                lblEventStart.SetBinding(Label.TextProperty, "EventStart", stringFormat: "{0:dd-MMM-yyyy}");
                grid.Children.Add(lblEventStart, 0, 0);

                var lblEventDays = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1"),
                    VerticalOptions = LayoutOptions.Center
                };
                lblEventDays.SetBinding(Label.TextProperty, "EventDays");
                grid.Children.Add(lblEventDays, 1, 0);

                var lblEvent = new Label
                {
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1"),
                    VerticalOptions = LayoutOptions.Center
                };
                lblEvent.SetBinding(Label.TextProperty, "Event");
                grid.Children.Add(lblEvent, 2, 0);

                var lblStatus = new Label
                {
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1"),
                    Margin = new Thickness(0, 0, 20, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                lblStatus.SetBinding(Label.TextProperty, "BookingStatus");
                grid.Children.Add(lblStatus, 3, 0);

                cell.View = grid;
                return cell;
            });
        }

        private Style FindStyle(string key)
        {
            // If the key exists here but holds something other than a Style, null is returned and
            // application resources are not checked.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            // A null Style leaves each label with only its explicitly set properties.
            return null;
        }
    }
}
