/*
 * Code-behind for a compiled XAML page that can also build, in code, a list-row template. Each row
 * is a ViewCell whose grid holds an expand image, a displayed image, a show-on-map checkbox, a
 * name label and a menu icon, all bound to properties of the row's item. The name label's
 * converter is found by key, first in the page's resources and then in the application's.
 */
using OMN3.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GM : ContentPage
    {
        public GM()
        {
            InitializeComponent();
        }

        private DataTemplate CreateItemTemplate()
        {
            // The factory runs for each cell created, so each row gets its own controls and
            // gesture recognizers, and their bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 8,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The star weights add up to 100 (10+10+5+10+50+15), so each column takes that
                // percentage of the row width; column 0 holds no child and works as a 10% indent.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

                var expandImage = new Image { VerticalOptions = LayoutOptions.CenterAndExpand };
                expandImage.SetBinding(Image.SourceProperty, "Expanded");
                Grid.SetColumn(expandImage, 1);
                var expandTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The recognizer takes the image's binding context, so a tap runs the item's own
                // CommandItemTapped command.
                expandTap.SetBinding(TapGestureRecognizer.CommandProperty, "CommandItemTapped");
                expandImage.GestureRecognizers.Add(expandTap);
                grid.Children.Add(expandImage);

                var displayedImage = new Image { Margin = new Thickness(0) };
                displayedImage.SetBinding(Image.SourceProperty, "DisplayedImage");
                Grid.SetColumn(displayedImage, 2);
                grid.Children.Add(displayedImage);

                var showOnMap = new CheckBox();
                // TwoWay, so ticking the box writes the new value back to the item's ShowOnMap.
                showOnMap.SetBinding(CheckBox.IsCheckedProperty, "ShowOnMap", BindingMode.TwoWay);
                Grid.SetColumn(showOnMap, 3);
                grid.Children.Add(showOnMap);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // Path "." passes the whole item to the converter, not a single property; if no
                // converter is found, null is passed and no conversion is applied.
                nameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("MelvatraCloudNameConverter")));
                nameLabel.SetBinding(Label.TextColorProperty, "ForegroundBrush");
                Grid.SetColumn(nameLabel, 4);
                nameLabel.SetDynamicResource(StyleProperty, "LabelStylePrimary");
                grid.Children.Add(nameLabel);

                var menuImage = new Image
                {
                    Source = "hamburger_hover",
                    WidthRequest = 20,
                    HeightRequest = 20
                };
                // Setting the context explicitly to the row item means the image tapped in the
                // handler carries that item.
                menuImage.SetBinding(BindingContextProperty, ".");
                // Only Android gets a 10-unit right margin; other platforms get none.
                menuImage.Margin = Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 0, 10, 0)
                    : new Thickness(0, 0, 0, 0);
                menuImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                Grid.SetColumn(menuImage, 5);
                var menuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                menuTap.Tapped += TapGestureRecognizer_Tapped;
                menuImage.GestureRecognizers.Add(menuTap);
                grid.Children.Add(menuImage);

                var stack = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 20, 0)
                };
                // The row background comes from the item's BackgroundBrush; the stack's 20-unit
                // right margin sits outside it.
                stack.SetBinding(BackgroundColorProperty, "BackgroundBrush");
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            });
        }

        /// <summary>
        /// A key found in page resources wins, even if its value is not a converter: the "as" cast
        /// then gives null and the application resources are not searched.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
