/*
 * Builds the styles and icons settings page in code as a scrolling vertical stack with sections
 * for waypoints, routepoints, trackpoints and markers. Each control binds by path to a property
 * under SettingsPanelVM.SettingsVM on the page's binding context. Static helpers build the shared
 * labels, separators, picker rows and switch rows, so every row gets the same dynamic style and
 * background resources. Picker selections, switch toggles, icon taps and leaving the distance
 * entry are passed to the page's handlers.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Controls;
using OMN3.Converters;
using OMN3.Converters.Settings;

namespace OMN3.UI
{
    public partial class IconStylesSettings : ContentPage
    {
        /// <summary>
        /// Prefix for every binding path, so each binding goes through two nested properties of the
        /// binding context. For example, "DefaultWpIcon" becomes
        /// "SettingsPanelVM.SettingsVM.DefaultWpIcon".
        /// </summary>
        private const string SettingsPath = "SettingsPanelVM.SettingsVM.";
        private const string LabelStyleKey = "LabelStylePrimary";
        /// <summary>
        /// Resolved as a dynamic resource, so a change to this key recolours both the page and
        /// every picker row.
        /// </summary>
        private const string BackgroundColorKey = "PageBackgroundColor";

        /// <summary>
        /// Kept as fields so other members of the page can reach these controls after the layout is
        /// built.
        /// </summary>
        private Picker wpStylePicker, rtptPicker, rtptLinePicker, tkptPicker, tkptLinePicker;
        private Switch SwRtIcon, SwTkIcon;
        private Entry TxtDistance;

        private void InitializeComponent()
        {
            var iconConverter = new MelvatraIconToImageSourceConverter();
            var negationConverter = new BooleanNegationConverter();

            Resources = new ResourceDictionary
            {
                { "MelvatraIconToImageSourceConverter", iconConverter },
                { "BooleanNegationConverter", negationConverter }
            };
            Title = "Styles / Icons";
            Padding = new Thickness(10);
            SetDynamicResource(BackgroundColorProperty, BackgroundColorKey);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Padding = new Thickness(0, 0, 10, 0)
            };

            // Waypoints
            content.Children.Add(CreatePrimaryLabel("Default waypoint icon"));
            content.Children.Add(CreateSeparator());

            var wpIconRow = new StackLayout
            {
                HeightRequest = 44,
                Orientation = StackOrientation.Horizontal,
                InputTransparent = false
            };
            var wpIcon = new Image { HorizontalOptions = LayoutOptions.Start };
            wpIcon.SetBinding(Image.SourceProperty, new Binding(SettingsPath + "DefaultWpIcon", converter: iconConverter));
            AddTapHandler(wpIcon, WpIconCellTapped);
            wpIconRow.Children.Add(wpIcon);
            var wpIconName = CreatePrimaryLabel(null);
            wpIconName.HorizontalOptions = LayoutOptions.FillAndExpand;
            wpIconName.VerticalOptions = LayoutOptions.Center;
            wpIconName.SetBinding(Label.TextProperty, SettingsPath + "DefaultWpIconDisplayName");
            AddTapHandler(wpIconName, WpIconCellTapped);
            wpIconRow.Children.Add(wpIconName);
            content.Children.Add(wpIconRow);
            content.Children.Add(CreateSeparator());

            wpStylePicker = new Picker();
            content.Children.Add(CreatePickerRow("Waypoint icon style", wpStylePicker, wpStylePicker_SelectedIndexChanged));
            content.Children.Add(CreateSeparator());
            content.Children.Add(CreateSpacer());
            content.Children.Add(CreateSpacer());

            // Routepoints
            content.Children.Add(CreatePrimaryLabel("Default routepoint icon"));
            content.Children.Add(CreateSeparator());

            var rtIconRow = new StackLayout
            {
                HeightRequest = 44,
                Orientation = StackOrientation.Horizontal,
                InputTransparent = false,
                Padding = new Thickness(10)
            };
            var rtIcon = new Image();
            rtIcon.SetBinding(Image.SourceProperty, new Binding(SettingsPath + "DefaultRtIcon", converter: iconConverter));
            rtIcon.SetBinding(IsVisibleProperty, new Binding(SettingsPath + "DefaultRoutepointIconCheckBoxValue", converter: negationConverter));
            AddTapHandler(rtIcon, RtptIconCellTapped);
            rtIconRow.Children.Add(rtIcon);
            var rtIconName = CreatePrimaryLabel(null);
            rtIconName.HorizontalOptions = LayoutOptions.FillAndExpand;
            rtIconName.VerticalOptions = LayoutOptions.Center;
            rtIconName.SetBinding(Label.TextProperty, SettingsPath + "DefaultRtIconDisplayName");
            rtIconName.SetBinding(IsVisibleProperty, new Binding(SettingsPath + "DefaultRoutepointIconCheckBoxValue", BindingMode.OneWay, negationConverter));
            AddTapHandler(rtIconName, RtptIconCellTapped);
            rtIconRow.Children.Add(rtIconName);
            rtIconRow.Children.Add(CreateNoIconLabel());
            SwRtIcon = new Switch { VerticalOptions = LayoutOptions.Center };
            SwRtIcon.SetBinding(Switch.IsToggledProperty, new Binding(SettingsPath + "DefaultRoutepointIconCheckBoxValue", BindingMode.TwoWay));
            SwRtIcon.Toggled += RtptNoIconToggled;
            rtIconRow.Children.Add(SwRtIcon);
            content.Children.Add(rtIconRow);
            content.Children.Add(CreateSeparator());

            rtptPicker = new Picker();
            rtptPicker.SetBinding(IsEnabledProperty, new Binding(SettingsPath + "DefaultRoutepointIconCheckBoxValue", BindingMode.OneWay, negationConverter));
            content.Children.Add(CreatePickerRow("Routepoint icon style", rtptPicker, rtptPicker_SelectedIndexChanged));
            content.Children.Add(CreateSeparator());

            rtptLinePicker = new Picker();
            content.Children.Add(CreatePickerRow("Routepoint line style", rtptLinePicker, rtptLinePicker_SelectedIndexChanged));
            content.Children.Add(CreateSeparator());
            content.Children.Add(CreateSpacer());
            content.Children.Add(CreateSpacer());

            // Trackpoints
            content.Children.Add(CreatePrimaryLabel("Default trackpoint icon"));
            content.Children.Add(CreateSeparator());

            var tkIconRow = new StackLayout
            {
                HeightRequest = 44,
                Orientation = StackOrientation.Horizontal,
                InputTransparent = false,
                Padding = new Thickness(10)
            };
            var tkIcon = new Image();
            tkIcon.SetBinding(Image.SourceProperty, new Binding(SettingsPath + "DefaultTkIcon", converter: iconConverter));
            tkIcon.SetBinding(IsVisibleProperty, new Binding(SettingsPath + "DefaultTrackpointIconCheckBoxValue", converter: negationConverter));
            AddTapHandler(tkIcon, TkptIconCellTapped);
            tkIconRow.Children.Add(tkIcon);
            var tkIconName = CreatePrimaryLabel(null);
            tkIconName.HorizontalOptions = LayoutOptions.FillAndExpand;
            tkIconName.VerticalOptions = LayoutOptions.Center;
            tkIconName.SetBinding(Label.TextProperty, SettingsPath + "DefaultTkIconDisplayName");
            tkIconName.SetBinding(IsVisibleProperty, new Binding(SettingsPath + "DefaultTrackpointIconCheckBoxValue", converter: negationConverter));
            AddTapHandler(tkIconName, TkptIconCellTapped);
            tkIconRow.Children.Add(tkIconName);
            tkIconRow.Children.Add(CreateNoIconLabel());
            SwTkIcon = new Switch { VerticalOptions = LayoutOptions.Center };
            SwTkIcon.SetBinding(Switch.IsToggledProperty, SettingsPath + "DefaultTrackpointIconCheckBoxValue");
            SwTkIcon.Toggled += TkptNoIconToggled;
            tkIconRow.Children.Add(SwTkIcon);
            content.Children.Add(tkIconRow);
            content.Children.Add(CreateSeparator());

            tkptPicker = new Picker();
            tkptPicker.SetBinding(IsEnabledProperty, new Binding(SettingsPath + "DefaultTrackpointIconCheckBoxValue", converter: negationConverter));
            content.Children.Add(CreatePickerRow("Trackpoint icon style", tkptPicker, tkptPicker_SelectedIndexChanged));
            content.Children.Add(CreateSeparator());

            tkptLinePicker = new Picker();
            content.Children.Add(CreatePickerRow("Trackpoint line style", tkptLinePicker, tkptLinePicker_SelectedIndexChanged));
            content.Children.Add(CreateSeparator());
            content.Children.Add(CreateSpacer());
            content.Children.Add(CreateSpacer());

            // Markers
            var distanceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            distanceRow.Children.Add(CreateRowCaption("Tick mark and arrow interval"));
            TxtDistance = new Entry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            TxtDistance.SetBinding(Entry.TextProperty, SettingsPath + "MarkersDistance");
            TxtDistance.Unfocused += TxtDistanceUnfocussed;
            distanceRow.Children.Add(TxtDistance);
            var distanceUnit = CreatePrimaryLabel(null);
            distanceUnit.HorizontalOptions = LayoutOptions.End;
            distanceUnit.VerticalOptions = LayoutOptions.Center;
            distanceUnit.SetBinding(Label.TextProperty, SettingsPath + "DistanceString");
            distanceRow.Children.Add(distanceUnit);
            content.Children.Add(distanceRow);
            content.Children.Add(CreateSeparator());

            content.Children.Add(CreateSwitchRow("Show only one arrow or marker on a route", new Binding(SettingsPath + "MarkersShowOnlyOne")));
            content.Children.Add(CreateSeparator());
            content.Children.Add(CreateSpacer());
            content.Children.Add(CreateSpacer());

            content.Children.Add(CreateSwitchRow("Enable scaling", new Binding(SettingsPath + "ScaleDataOnMap", BindingMode.TwoWay)));
            content.Children.Add(CreateSeparator());

            Content = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 10, 0, 10),
                Content = content
            };
        }

        private static Label CreatePrimaryLabel(string text)
        {
            var label = new Label();
            // Null leaves Text unset, so a later binding on Text can supply the value.
            if (text != null)
            {
                label.Text = text;
            }
            // A dynamic style follows later changes to the resource, where a static lookup would
            // keep the first value.
            label.SetDynamicResource(StyleProperty, LabelStyleKey);
            return label;
        }

        private static Label CreateRowCaption(string text)
        {
            var label = CreatePrimaryLabel(text);
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            label.VerticalOptions = LayoutOptions.Center;
            return label;
        }

        private static Label CreateNoIconLabel()
        {
            var label = CreatePrimaryLabel("No icon");
            label.HorizontalOptions = LayoutOptions.EndAndExpand;
            label.VerticalOptions = LayoutOptions.Center;
            return label;
        }

        private static Label CreateSpacer()
        {
            // A single space gives the label one line of height, which acts as vertical padding
            // between sections.
            return new Label { Text = " " };
        }

        private static Separator CreateSeparator()
        {
            var separator = new Separator();
            separator.SetValue(Separator.ThicknessProperty, 1d);
            separator.SetValue(BackgroundColorProperty, Color.LightGray);
            // Zero spacing on both sides keeps the line tight, while the parent stack's Spacing of
            // 10 still separates it from its neighbours.
            separator.SetValue(Separator.SpacingAfterProperty, 0d);
            separator.SetValue(Separator.SpacingBeforeProperty, 0d);
            return separator;
        }

        private static void AddTapHandler(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }

        private static StackLayout CreatePickerRow(string caption, Picker picker, EventHandler selectionChanged)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 0)
            };
            var label = CreateRowCaption(caption);
            label.FontSize = 16;
            row.Children.Add(label);

            // The handler fires on any later SelectedIndex change, including changes set from
            // code.
            picker.SelectedIndexChanged += selectionChanged;
            picker.SetDynamicResource(BackgroundColorProperty, BackgroundColorKey);
            picker.WidthRequest = 150;
            picker.HorizontalOptions = LayoutOptions.EndAndExpand;
            picker.VerticalOptions = LayoutOptions.Center;
            row.Children.Add(picker);
            return row;
        }

        private static StackLayout CreateSwitchRow(string caption, Binding toggledBinding)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            row.Children.Add(CreateRowCaption(caption));
            var toggle = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // The binding mode comes from the caller. The scaling row asks for TwoWay, while the
            // single-marker row uses the property's default mode.
            toggle.SetBinding(Switch.IsToggledProperty, toggledBinding);
            row.Children.Add(toggle);
            return row;
        }
    }
}
