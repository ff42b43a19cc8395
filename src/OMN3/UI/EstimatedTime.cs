/*
 * Settings page that lets the user pick, add or delete estimated-time profiles held by the
 * app-wide settings view model. FillProfileCombo copies each profile's name into the picker in
 * list order, so a picker index addresses the same position in EstimatedTimeCombo. Selection
 * changes and loss of focus push the chosen profile back through SetSelectedEstimatedTimeProfile.
 * New and Delete run the view model's command first, then rebuild the picker and select its last
 * entry. Every handler logs any exception and rethrows the one LoggingHelper returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OMN3.ViewModels;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.UI
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class EstimatedTime : ContentPage
    {
        /// <summary>
        /// Backing field for SettingsPanelVM; stays null until the property is first read.
        /// </summary>
        private SettingsPanelViewModel settingsPanelVM;
        public EstimatedTime()
        {
            try
            {
                InitializeComponent();
                FillProfileCombo();
                // Runs after the picker is filled, so the current profile's name is already among
                // its items.
                profilePicker.SelectedItem = App.SharedApp.SettingsVM.SelectedEstimatedTimeProfile.Name;
                // The page is its own binding context, so bindings can reach SettingsPanelVM.
                this.BindingContext = this;

            }

            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }

        }
        private void FillProfileCombo()
        {
            try
            {
                // Cleared first so repeated refills after New or Delete do not pile up duplicate
                // names.
                profilePicker.Items.Clear();
                foreach (ViewModels.EstimatedTime et in App.SharedApp.SettingsVM.EstimatedTimeCombo)
                {
                    profilePicker.Items.Add(et.Name);
                }
            }
            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }
        }

        private async void PickerUnfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is chosen, which would be out of range for the
                // list lookup.
                if (profilePicker.SelectedIndex >= 0)
                {
                    await App.SharedApp.SettingsVM.SetSelectedEstimatedTimeProfile(App.SharedApp.SettingsVM.EstimatedTimeCombo[profilePicker.SelectedIndex]);
                }
            }
            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }

        }

        private async void NewClicked(object sender, EventArgs e)
        {
            try
            {
                await App.SharedApp.SettingsVM.ExecuteEstimatedTimeNewPofile();
                FillProfileCombo();
                if (App.SharedApp.SettingsVM.EstimatedTimeCombo.Count > 0)
                {
                    // With three profiles after the command this selects index 2, the final entry.
                    profilePicker.SelectedIndex = App.SharedApp.SettingsVM.EstimatedTimeCombo.Count - 1;
                }
            }
            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }

        }

        private async void DeleteClicked(object sender, EventArgs e)
        {
            try
            {
                await App.SharedApp.SettingsVM.ExecuteEstimatedTimeDeleteProfile();
                FillProfileCombo();
                // When the last profile was deleted the picker is left empty with no selection.
                if (App.SharedApp.SettingsVM.EstimatedTimeCombo.Count > 0)
                {
                    profilePicker.SelectedIndex = App.SharedApp.SettingsVM.EstimatedTimeCombo.Count - 1;
                }
            }
            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }
        }

        private async void profilePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (profilePicker.SelectedIndex >= 0)
                {
                    await App.SharedApp.SettingsVM.SetSelectedEstimatedTimeProfile(App.SharedApp.SettingsVM.EstimatedTimeCombo[profilePicker.SelectedIndex]);
                }
            }
            catch (Exception err)
            {
                throw LoggingHelper.LogException(err);
            }
        }

        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                try
                {
                    // Built on first access and reused by later reads.
                    if (settingsPanelVM == null)
                    {
                        settingsPanelVM = new SettingsPanelViewModel();
                    }

                    return settingsPanelVM;
                }

                catch (Exception err)
                {
                    throw LoggingHelper.LogException(err);
                }

            }
        }
    }

}
