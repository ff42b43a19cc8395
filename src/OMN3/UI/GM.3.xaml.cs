/*
 * Builds, in code, a list row template whose rows each show an image, a check box, a text label
 * and a menu icon, all bound to the row's item. The label's text comes from passing the whole item
 * through a converter that FindConverter looks up by key, first in the page's resources and then
 * in the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GM : ContentPage
	{
		public GM()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Each read of this property creates a new DataTemplate, which calls CreateCloudItemCell
        /// to build a fresh cell for each row.
        /// </summary>
        private DataTemplate CloudItemTemplate => new DataTemplate(CreateCloudItemCell);

        private ViewCell CreateCloudItemCell()
        {
            var rowLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 20, 0)
            };
            rowLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundBrush");

            var grid = new Grid
            {
                ColumnSpacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Star widths add up to 100, so they act as percentages of the width left after the
            // four 8-unit gaps. On a 300-wide row, 268 remains and the label column gets 60% of
            // it, about 161. Column 0 holds no child and only leaves space.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

            var displayedImage = new Image { Margin = new Thickness(0) };
            displayedImage.SetBinding(Image.SourceProperty, "DisplayedImage");
            Grid.SetColumn(displayedImage, 1);
            grid.Children.Add(displayedImage);

            var showOnMapCheckBox = new CheckBox();
            // TwoWay writes the user's check back to ShowOnMap on the item.
            showOnMapCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ShowOnMap", BindingMode.TwoWay);
            Grid.SetColumn(showOnMapCheckBox, 2);
            grid.Children.Add(showOnMapCheckBox);

            var nameLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // Path "." passes the whole item, not one property, to the converter.
            nameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("MelvatraCloudNameConverter")));
            nameLabel.SetBinding(Label.TextColorProperty, "ForegroundBrush");
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStylePrimary");
            Grid.SetColumn(nameLabel, 3);
            grid.Children.Add(nameLabel);

            var menuImage = new Image
            {
                Source = "hamburger_hover",
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 10, 0) : new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // With the item as context, the tap handler can reach the row's item through the
            // sender.
            menuImage.SetBinding(BindableObject.BindingContextProperty, ".");
            Grid.SetColumn(menuImage, 4);
            var menuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            menuTap.Tapped += TapGestureRecognizer_Tapped;
            menuImage.GestureRecognizers.Add(menuTap);
            grid.Children.Add(menuImage);

            rowLayout.Children.Add(grid);

            return new ViewCell { View = rowLayout };
        }

        private IValueConverter FindConverter(string key)
        {
            // Page resources win over application resources under the same key. A value that is
            // not an IValueConverter gives null without checking the application.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }
            return null;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
    }
}
