/*
 * Builds the list row for this page: a stack whose background follows the item's BackgroundBrush,
 * wrapping a five-column grid of arrow image, item image, map checkbox, name label and menu icon.
 * Each control binds to a property of the row's item, and the name text passes the whole item
 * through a converter that FindConverter resolves from page or application resources. Tapping the
 * menu icon goes to TapGestureRecognizer_Tapped.
 */
using Xamarin.Forms;

namespace OMN3.UI
{
    public partial class GM : ContentPage
    {
        /// <summary>
        /// Builds the row shown for each item in the list
        /// </summary>
        private ViewCell CreateItemCell()
        {
            var itemLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 20, 0)
            };
            itemLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundBrush");

            var itemGrid = new Grid
            {
                ColumnSpacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Star widths total 100, so each column takes that share of the row after spacing: the
            // name gets 45%, and column 0 (25%) shows the expand arrow.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

            var arrowImage = new Image();
            // No column is set, so the arrow stays in the grid's default column 0.
            arrowImage.SetBinding(Image.SourceProperty, "Expanded");
            itemGrid.Children.Add(arrowImage);

            var displayedImage = new Image
            {
                Margin = new Thickness(0)
            };
            displayedImage.SetBinding(Image.SourceProperty, "DisplayedImage");
            Grid.SetColumn(displayedImage, 1);
            itemGrid.Children.Add(displayedImage);

            var showOnMapCheckBox = new CheckBox();
            // TwoWay binding writes checkbox toggles back into the item's ShowOnMap property.
            showOnMapCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ShowOnMap", BindingMode.TwoWay);
            Grid.SetColumn(showOnMapCheckBox, 2);
            itemGrid.Children.Add(showOnMapCheckBox);

            var nameLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // Path "." hands the whole item to the converter. If no converter is found, the
            // binding gets null and the label shows the item without conversion.
            nameLabel.SetBinding(Label.TextProperty, ".", converter: FindConverter("MelvatraCloudNameConverter"));
            nameLabel.SetBinding(Label.TextColorProperty, "ForegroundBrush");
            Grid.SetColumn(nameLabel, 3);
            // A dynamic resource reapplies the style whenever LabelStylePrimary is replaced at
            // runtime.
            nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStylePrimary");
            itemGrid.Children.Add(nameLabel);

            var menuImage = new Image
            {
                Source = ImageSource.FromFile("hamburger_hover"),
                WidthRequest = 20,
                HeightRequest = 20
            };
            // The image's binding context is the row item itself, so the tap handler receives an
            // element tied to that row.
            menuImage.SetBinding(BindableObject.BindingContextProperty, ".");
            // Only Android gets a 10-unit right margin.
            menuImage.Margin = Device.RuntimePlatform == Device.Android
                ? new Thickness(0, 0, 10, 0)
                : new Thickness(0, 0, 0, 0);
            menuImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            Grid.SetColumn(menuImage, 4);

            var menuTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            menuTap.Tapped += TapGestureRecognizer_Tapped;
            menuImage.GestureRecognizers.Add(menuTap);
            itemGrid.Children.Add(menuImage);

            itemLayout.Children.Add(itemGrid);

            return new ViewCell
            {
                View = itemLayout
            };
        }

        /// <summary>
        /// Looks up a converter in the page resources, then in the application resources
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            // Page resources win. A key found here but holding something other than a converter
            // gives null without trying the application resources.
            if (Resources != null && Resources.TryGetValue(key, out object pageValue))
            {
                return pageValue as IValueConverter;
            }

            // The null-conditional covers the case where no Application instance exists yet.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
            {
                return appValue as IValueConverter;
            }

            // Null when neither dictionary has the key.
            return null;
        }
    }
}
