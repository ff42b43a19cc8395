/*
 * Settings page where the user picks a coordinate system and, depending on that system, its
 * display precision and whether grid references use prefix letters and spaces. The constructor
 * takes the app-wide settings view model, listens to its PropertyChanged, selects the current
 * system in the picker and builds the UI once. UpdateUI adds or removes table cells according to
 * the view model's visibility flags and loads the active system's stored values into the controls.
 * The picker and switch handlers write control values back to whichever system's properties match
 * the first visible flag they check. Because any property change reruns UpdateUI, these writes
 * come back as control refreshes.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OMN3.ViewModels;
using OMN3.Utils;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoordinatesSetting : ContentPage
    {
        private readonly SettingsViewModel _SettingsViewModel;

        private SettingsPanelViewModel settingsPanelVM;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public SettingsPanelViewModel SettingsPanelVM
        {
            get
            {
                if (settingsPanelVM == null)
                {
                    settingsPanelVM = new SettingsPanelViewModel();
                }

                return settingsPanelVM;
            }
        }

        public CoordinatesSetting()
        {
            InitializeComponent();

            _SettingsViewModel = App.SharedApp.SettingsVM;
            _SettingsViewModel.PropertyChanged += OnPropertyChanged;

            // The picker's items line up with CoordinateCombo by position; if the stored selection
            // is not in the list, IndexOf gives -1 and the picker shows no selection.
            CoordinatePicker.SelectedIndex = _SettingsViewModel.CoordinateCombo.IndexOf(_SettingsViewModel.SelectedCoordinateCombo);

            UpdateUI();

            // The page is its own binding context, so bindings can reach SettingsPanelVM.
            BindingContext = this;
        }

        /// <summary>
        /// Great Britain is checked before Ireland; if neither grid is visible, the toggle is not
        /// stored.
        /// </summary>
        private void PrefixValueChanged(object sender, EventArgs e)
        {
            if (_SettingsViewModel.NationGridGreatBritainVisible)
            {
               _SettingsViewModel.OsgbUsePrefixLetters = PrefixSwitch.IsToggled;
            }
            else if (_SettingsViewModel.NationGridIrelandVisible)
            {
                _SettingsViewModel.IngUsePrefixLetter = PrefixSwitch.IsToggled;
            }
        }

        private void SpaceValueChanged(object sender, EventArgs e)
        {
            if (_SettingsViewModel.NationGridGreatBritainVisible)
            {
                _SettingsViewModel.OsgbUseSpaces = SpacesSwitch.IsToggled;
            }
            else if (_SettingsViewModel.NationGridIrelandVisible)
            {
                _SettingsViewModel.IngUseSpaces = SpacesSwitch.IsToggled;
            }
        }

        /// <summary>
        /// Reacts to any property name, so every change in the view model triggers a full UI
        /// refresh.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            if (_SettingsViewModel.LatitudeLongitudeVisible)
            {
                // Latitude/longitude has no precision choice, so the cell is dropped from the
                // table.
                TableView.Children.Remove(PrecisionCell);
            }
            else if (!TableView.Children.Contains(PrecisionCell))
            {
                // Position 1 puts the cell right after the first row; the Contains check keeps
                // repeated refreshes from inserting it twice.
                TableView.Children.Insert(1, PrecisionCell);
            }

            if (_SettingsViewModel.UtmVisible || _SettingsViewModel.LatitudeLongitudeVisible || _SettingsViewModel.Lambert93FranceVisible)
            {
                TableView.Children.Remove(PrefixCell);
                TableView.Children.Remove(SpacesCell);
            }
            else if (!TableView.Children.Contains(PrefixCell))
            {
                // Indices 2 and 3 follow the precision cell, which is always present when these
                // cells are shown.
                TableView.Children.Insert(2, PrefixCell);
                TableView.Children.Insert(3, SpacesCell);
            }

            if (_SettingsViewModel.NationGridGreatBritainVisible)
            {
                // Precision is a shared list of choices, and each system keeps its own value; the
                // index selects that value in the picker.
                int precIndex = _SettingsViewModel.Precision.IndexOf(_SettingsViewModel.OsgbPrecision);
                PrecisionPicker.SelectedIndex = precIndex;

                PrefixSwitch.IsToggled = _SettingsViewModel.OsgbUsePrefixLetters;
                SpacesSwitch.IsToggled = _SettingsViewModel.OsgbUseSpaces;
            }
            else if (_SettingsViewModel.NationGridIrelandVisible)
            {
                int precIndex = _SettingsViewModel.Precision.IndexOf(_SettingsViewModel.IngPrecision);
                PrecisionPicker.SelectedIndex = precIndex;

                PrefixSwitch.IsToggled = _SettingsViewModel.IngUsePrefixLetter;
                SpacesSwitch.IsToggled = _SettingsViewModel.IngUseSpaces;
            }
            else if (_SettingsViewModel.UtmVisible)
            {
                int precIndex = _SettingsViewModel.Precision.IndexOf(_SettingsViewModel.UtmPrecision);
                PrecisionPicker.SelectedIndex = precIndex;
            }
            else if (_SettingsViewModel.Lambert93FranceVisible)
            {
                int precIndex = _SettingsViewModel.Precision.IndexOf(_SettingsViewModel.Lambert93Precision);
                PrecisionPicker.SelectedIndex = precIndex;
            }
        }

        void CoordinatePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            CoordinateChanged();
        }

        void CoordinateChanged()
        {
            // Expects a valid selection, since the index is used directly in CoordinateCombo.
            var newCoord = _SettingsViewModel.CoordinateCombo[CoordinatePicker.SelectedIndex];
            _SettingsViewModel.SelectedCoordinateCombo = newCoord;
        }

        void PrecisionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            PrecisionChanged();
        }

        void PrecisionChanged()
        {
            // The selected value is stored only for the first system whose flag is set; with
            // latitude/longitude active, nothing is written.
            var newPrec = _SettingsViewModel.Precision[PrecisionPicker.SelectedIndex];

            if (_SettingsViewModel.NationGridGreatBritainVisible)
            {
                _SettingsViewModel.OsgbPrecision = newPrec;
            }
            else if (_SettingsViewModel.UtmVisible)
            {
                _SettingsViewModel.UtmPrecision = newPrec;
            }
            else if (_SettingsViewModel.NationGridIrelandVisible)
            {
                _SettingsViewModel.IngPrecision = newPrec;
            }
            else if (_SettingsViewModel.Lambert93FranceVisible)
            {
                _SettingsViewModel.Lambert93Precision = newPrec;
            }
        }
    }
}
