/*
 * Builds in code the row template for a member list. Each row is a ViewCell with a two-column
 * grid: the block number on the left, and the name above the contact number on the right. Every
 * label binds by property name to the row's item and uses the style that FindStyle returns for one
 * key.
 */
using Xamarin.Forms;

namespace MyResident.Views
{
    public partial class HallBooking : ContentPage
    {
        private DataTemplate CreateMemberTemplate()
        {
            // The factory lambda runs for each cell created, so every row gets its own controls
            // and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid { VerticalOptions = LayoutOptions.Center };
                // With only one star row, the 40 has no other star row to be weighed against.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
                // Star widths 2 and 8 give the block number 20% of the width and the details 80%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });

                var blockLabel = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1"),
                    VerticalOptions = LayoutOptions.Center
                };
                blockLabel.SetBinding(Label.TextProperty, "blockno");
                Grid.SetColumn(blockLabel, 0);
                grid.Children.Add(blockLabel);

                var details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                };
                Grid.SetColumn(details, 1);

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1")
                };
                nameLabel.SetBinding(Label.TextProperty, "namepersons");
                details.Children.Add(nameLabel);

                var contactLabel = new Label
                {
                    TextColor = Color.Black,
                    Style = FindStyle("LabelTextStyle1")
                };
                // The format string adds a prefix to the bound value, so a contactno of 12345 is
                // shown as "Mo : 12345".
                contactLabel.SetBinding(Label.TextProperty, new Binding("contactno", stringFormat: "Mo : {0}"));
                details.Children.Add(contactLabel);

                grid.Children.Add(details);

                return new ViewCell { View = grid };
            });
        }
    }
}
