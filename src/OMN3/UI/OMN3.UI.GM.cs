/*
 * Builds each list cell in code: a stack layout holding a five-column grid whose controls bind to
 * properties of the cell's item. An arrow image runs the item's own command, a checkbox edits
 * ShowOnMap, a spinner shows while loading, a label shows a converted name, and a menu icon sends
 * taps to a handler on root. Converters come from FindResource, which checks root's resources
 * before the application's.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace OMN3.UI
{
	public partial class GM : global::Xamarin.Forms.ContentPage
	{
		private sealed partial class afv
		{
			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell();

				var stackLayout = new StackLayout
				{
					Spacing = 0,
					Margin = new Thickness(0, 0, 20, 0)
				};
				stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundBrush");

				var grid = new Grid
				{
					ColumnSpacing = 8,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				// Star widths 5, 10, 10, 60 and 15 add up to 100, so they split the width left
				// after spacing by percentage. With 300 units left, the name column gets 180.
				// Column 0 is given no child and acts only as a left indent.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

				var expanderImage = new Image
				{
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// The Expanded value is used directly as the image source, so the item decides
				// which arrow picture appears.
				expanderImage.SetBinding(Image.SourceProperty, "Expanded");
				Grid.SetColumn(expanderImage, 1);
				var expanderTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				expanderTap.SetBinding(TapGestureRecognizer.CommandProperty, "CommandFileArrowTapped");
				expanderImage.GestureRecognizers.Add(expanderTap);
				grid.Children.Add(expanderImage);

				var showOnMapCheckBox = new CheckBox
				{
					HorizontalOptions = LayoutOptions.Center,
					WidthRequest = 100
				};
				// The path "." hands the whole item to the converter, so the item itself decides
				// whether the checkbox is visible, not one of its properties.
				showOnMapCheckBox.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("GpxFileToBoolConverter")));
				// Two-way binding writes each tap on the checkbox back to ShowOnMap on the item.
				showOnMapCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("ShowOnMap", BindingMode.TwoWay));
				Grid.SetColumn(showOnMapCheckBox, 2);
				grid.Children.Add(showOnMapCheckBox);

				var loadingIndicator = new ActivityIndicator
				{
					HorizontalOptions = LayoutOptions.Center
				};
				loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
				loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
				// The spinner sits in the same column as the checkbox and is shown only while
				// IsLoading is true.
				Grid.SetColumn(loadingIndicator, 2);
				grid.Children.Add(loadingIndicator);

				var nameLabel = new Label
				{
					Margin = new Thickness(0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					LineBreakMode = LineBreakMode.NoWrap
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("MelvatraCloudNameConverter")));
				nameLabel.SetBinding(Label.TextColorProperty, "ForegroundBrush");
				Grid.SetColumn(nameLabel, 3);
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStylePrimary");
				grid.Children.Add(nameLabel);

				var menuImage = new Image
				{
					Source = "hamburger_hover",
					WidthRequest = 20,
					HeightRequest = 20,
					Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 10, 0) : new Thickness(0, 0, 0, 0),
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				menuImage.SetBinding(BindableObject.BindingContextProperty, ".");
				Grid.SetColumn(menuImage, 4);
				var menuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// This is an event handler on root, not a command binding. Every cell built here
				// subscribes to root's method.
				menuTap.Tapped += root.TapGestureRecognizer_Tapped;
				menuImage.GestureRecognizers.Add(menuTap);
				grid.Children.Add(menuImage);

				stackLayout.Children.Add(grid);
				viewCell.View = stackLayout;
				return viewCell;
			}

			/// <summary>
			/// Looks in root's resources first, then in the application's. A key found in neither
			/// place throws, so building the cell fails.
			/// </summary>
			object FindResource(string key)
			{
				if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
					return value;
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
					return value;
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
	}
}
