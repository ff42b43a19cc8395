/*
 * Binds an editing-settings page to the shared StaticSettings values. The constructor copies each
 * stored flag and color into the checkboxes and swatches before attaching the change handlers, so
 * that first fill does not write anything back. After that, every checkbox change goes straight
 * into StaticSettings. Tapping a swatch opens that color's own reused ColorPicker, whose callback
 * stores the chosen color and repaints the swatch. The reset button restores the default color
 * settings and then reloads the color-related controls from StaticSettings.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.Util;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditingSettings : ContentPage
    {
        /// <summary>
        /// There is one picker per color, and each is kept for the life of the page, so reopening a
        /// color reuses the same page instance instead of building a new one.
        /// </summary>
        readonly ColorPicker editColorPicker = new ColorPicker();
        readonly ColorPicker primaryHoverColorPicker = new ColorPicker();
        readonly ColorPicker secondaryHoverColorPicker = new ColorPicker();
        readonly ColorPicker selectedColorPicker = new ColorPicker();
        public EditingSettings()
        {
            InitializeComponent();

            ChkProtectedMode.IsChecked = StaticSettings.ProtectedEdit;
            ChkGrabHandles.IsChecked = StaticSettings.GrabHandle;
            ChkGrabHandleEditing.IsChecked = StaticSettings.GrabHandleEditOnly;
            ChkPrimaryHoverColor.IsChecked = StaticSettings.PrimaryHoverUse;
            ChkSecondaryHoverColor.IsChecked = StaticSettings.SecondaryHoverUse;
            ChkEditColor.IsChecked = StaticSettings.EditUse;
            ColorSelected.BackgroundColor = StaticSettings.SelectedColor;
            ColorPrimaryHover.BackgroundColor = StaticSettings.PrimaryHoverColor;
            ColorSecondaryHover.BackgroundColor = StaticSettings.SecondaryHoverColor;
            ColorEdit.BackgroundColor = StaticSettings.EditColor;

            // Handlers are attached only after the initial values are set; subscribing earlier
            // would make each initial assignment write the same value back to StaticSettings.
            ChkProtectedMode.CheckedChanged += ChkProtectedMode_CheckedChanged;
            ChkGrabHandles.CheckedChanged += ChkGrabHandles_CheckedChanged;
            ChkGrabHandleEditing.CheckedChanged += ChkGrabHandleEditing_CheckedChanged;
            ChkPrimaryHoverColor.CheckedChanged += ChkPrimaryHoverColor_CheckedChanged;
            ChkSecondaryHoverColor.CheckedChanged += ChkSecondaryHoverColor_CheckedChanged;
            ChkEditColor.CheckedChanged += ChkEditColor_CheckedChanged;

            BtnReset.Clicked += BtnReset_Clicked;
            // The protected-mode row is hidden, but its checkbox is still filled and wired above,
            // so ProtectedEdit keeps being read and written.
            StkProtectedMode.IsVisible = false;
        }

        private void OnSelectedColorTapped(object sender, EventArgs e) {
            // The picker is seeded with the stored color on every tap, so it opens on the current
            // value rather than the last color picked on an earlier visit.
            selectedColorPicker.CurrentColor = StaticSettings.SelectedColor;
            // ColorSelected is assigned, not added to, so each tap replaces the previous callback
            // instead of stacking another one on the same picker.
            selectedColorPicker.ColorSelected = (s, a) => 
            { 
                StaticSettings.SelectedColor = a.CurrentColor; 
                // The swatch is repainted from StaticSettings after storing, so it shows whatever
                // value the setting actually holds.
                ColorSelected.BackgroundColor = StaticSettings.SelectedColor;
            };
            NavigationPage.SetHasNavigationBar(selectedColorPicker,false);
            // The push goes through the app's main page navigation stack, and the returned task is
            // not awaited, so the method returns as soon as the push starts.
            App.SharedApp.MainPage.Navigation.PushAsync(selectedColorPicker);
        } 
        private void OnPrimaryColorTapped(object sender, EventArgs e){
            primaryHoverColorPicker.CurrentColor = StaticSettings.PrimaryHoverColor;
            primaryHoverColorPicker.ColorSelected = (s,a) => 
            {
                StaticSettings.PrimaryHoverColor = a.CurrentColor;
                ColorPrimaryHover.BackgroundColor = StaticSettings.PrimaryHoverColor;
            };
            NavigationPage.SetHasNavigationBar(primaryHoverColorPicker,false);
            App.SharedApp.MainPage.Navigation.PushAsync(primaryHoverColorPicker);
        }
        private void OnSecondaryColorTapped(object sender, EventArgs e) {
            secondaryHoverColorPicker.CurrentColor = StaticSettings.SecondaryHoverColor;
            secondaryHoverColorPicker.ColorSelected = (s,a) => 
            {
                StaticSettings.SecondaryHoverColor = a.CurrentColor;
                ColorSecondaryHover.BackgroundColor = StaticSettings.SecondaryHoverColor;
            };
            NavigationPage.SetHasNavigationBar(secondaryHoverColorPicker,false);
            App.SharedApp.MainPage.Navigation.PushAsync(secondaryHoverColorPicker);
        }
        private void OnEditColorTapped(object sender, EventArgs e) {
            editColorPicker.CurrentColor = StaticSettings.EditColor;
            editColorPicker.ColorSelected = (s,a) => 
            {
                StaticSettings.EditColor = a.CurrentColor;
                ColorEdit.BackgroundColor = StaticSettings.EditColor;
            };
            NavigationPage.SetHasNavigationBar(editColorPicker,false);
            App.SharedApp.MainPage.Navigation.PushAsync(editColorPicker);
        }

        private void BtnReset_Clicked(object sender, EventArgs e) 
        {
            // Only the color swatches and the three color-use checkboxes are reloaded; the
            // protected-mode and grab-handle checkboxes are left as they are. Setting IsChecked
            // here fires the attached handlers when a value changes, which writes the freshly
            // reset value back into StaticSettings unchanged.
            StaticSettings.ResetDefaultColourSettings();
            ColorSelected.BackgroundColor = StaticSettings.SelectedColor;
            ColorPrimaryHover.BackgroundColor = StaticSettings.PrimaryHoverColor;
            ColorSecondaryHover.BackgroundColor = StaticSettings.SecondaryHoverColor;
            ColorEdit.BackgroundColor = StaticSettings.EditColor;
            ChkPrimaryHoverColor.IsChecked = StaticSettings.PrimaryHoverUse;
            ChkSecondaryHoverColor.IsChecked = StaticSettings.SecondaryHoverUse;
            ChkEditColor.IsChecked = StaticSettings.EditUse;
        }

        void ChkGrabHandleEditing_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each handler writes e.Value, the checkbox's new state, straight into its setting
            // with no confirmation or batching.
            StaticSettings.GrabHandleEditOnly = e.Value;
        }

        void ChkEditColor_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            StaticSettings.EditUse = e.Value;
        }

        void ChkSecondaryHoverColor_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            StaticSettings.SecondaryHoverUse = e.Value;
        }

        void ChkPrimaryHoverColor_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            StaticSettings.PrimaryHoverUse = e.Value;
        }

        void ChkGrabHandles_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            StaticSettings.GrabHandle = e.Value;
        }

        void ChkProtectedMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            StaticSettings.ProtectedEdit = e.Value;
        }
    }
}
