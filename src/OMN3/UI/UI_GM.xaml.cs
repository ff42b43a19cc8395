/*
 * Builds the GM page's interface at runtime. It loads the page's XAML markup, stores the named
 * elements in fields, and builds list rows in code. Each row is a three-column grid whose image,
 * text, colours and arrow command are bound to properties of that row's item. The menu icon's tap
 * goes to a page event handler. Text conversion uses a converter looked up by key, first in page
 * resources and then in application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace OMN3.UI
{
    public partial class GM : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // The markup must load first, because FindByName only sees elements that this load
            // adds to the page's name scope. Reordering would leave every field below unset.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::OMN3.UI.GM));
            // Each name string must match the element's x:Name in the markup exactly.
            this.listView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "listView");
            this.progressView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "progressView");
            this.BtnNewFolder = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Image>(this, "BtnNewFolder");
            this.BtnSync = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Image>(this, "BtnSync");
            this.StkInfoPanel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "StkInfoPanel");
        }

        /// <summary>
        /// Star widths 10, 75 and 15 split whatever width remains after the two 8-unit column gaps.
        /// For example, a 300-unit row leaves 284 units, giving columns of about 28.4, 213 and
        /// 42.6.
        /// </summary>
        private ViewCell CreateItemCell()
        {
            var cell = new ViewCell();

            var itemPanel = new StackLayout { Spacing = 0 };
            // String paths are resolved against each row's binding context, so a misspelt path
            // leaves the value unset instead of throwing.
            itemPanel.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundBrush");

            var itemGrid = new Grid
            {
                ColumnSpacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });

            var expandImage = new Image { VerticalOptions = LayoutOptions.CenterAndExpand };
            // The item's "Expanded" value must be usable as an image source, since it fills the
            // arrow icon directly.
            expandImage.SetBinding(Image.SourceProperty, "Expanded");
            Grid.SetColumn(expandImage, 0);
            var expandTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapping the arrow runs the item's own bound command, so each row acts on its own
            // item.
            expandTap.SetBinding(TapGestureRecognizer.CommandProperty, "CommandFileArrowTapped");
            expandImage.GestureRecognizers.Add(expandTap);
            itemGrid.Children.Add(expandImage);

            var nameLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // Path "." hands the whole item to the converter. A missing converter key throws
            // KeyNotFoundException while the row is being built.
            nameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("MelvatraCloudNameConverter")));
            nameLabel.SetBinding(Label.TextColorProperty, "ForegroundBrush");
            Grid.SetColumn(nameLabel, 1);
            itemGrid.Children.Add(nameLabel);

            // The fixed 20x20 menu icon gets a 10-unit right margin on Android only.
            var menuImage = new Image
            {
                Source = "hamburger_hover",
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 10, 0) : new Thickness(0)
            };
            // The image's binding context is set to the row's item itself. Its tap goes to an
            // event handler, not a bound command.
            menuImage.SetBinding(BindableObject.BindingContextProperty, ".");
            Grid.SetColumn(menuImage, 2);
            var menuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            menuTap.Tapped += TapGestureRecognizer_Tapped;
            menuImage.GestureRecognizers.Add(menuTap);
            itemGrid.Children.Add(menuImage);

            itemPanel.Children.Add(itemGrid);
            cell.View = itemPanel;
            return cell;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page key hides an
        /// application key with the same name. The null checks let the lookup skip either
        /// dictionary when it is absent.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// These fields stay null until __InitComponentRuntime has run its lookups.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ListView listView;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.StackLayout progressView;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Image BtnNewFolder;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Image BtnSync;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.StackLayout StkInfoPanel;
    }
}
