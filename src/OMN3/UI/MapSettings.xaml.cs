/*
 * Settings page whose controls bind to the shared settings view model. The orientation picker
 * stores its choice there and applies it through the platform service. Choosing a standard row
 * count rebuilds the expanded-row picker, so an expanded count never falls below the standard one.
 * Each expanded selection is saved back as an integer.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN3.Models;
using Microsoft.Extensions.Hosting;
using OMN3Core.Interfaces;
using OMN3.UI;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapSettings : ContentPage
    {
        string[] _Orientations = { "Auto", "Portrait", "Reversed Portrait", "Landscape", "Reversed Landscape" };
        public MapSettings()
        {
            InitializeComponent();
            BindingContext = App.SharedApp.SettingsVM;
            FillExtendedRowsPicker();
            orientationPicker.ItemsSource = _Orientations;
            orientationPicker.SelectedItem = App.SharedApp.SettingsVM.SupportedOrientation;
        }

        void FillExtendedRowsPicker()
        {
            try
            {
                // Runs once a standard count is selected; the picker starts with no items, so an
                // empty selection falls back to the saved expanded count.
                if (standardRowsPicker.SelectedItem != null)
                {
                    // Prefers the picker's current choice over the stored setting, so a choice
                    // made on this page survives the rebuild.
                    string SavedExtendedRows = extendedRowsPicker.SelectedItem?.ToString() ?? App.SharedApp.SettingsVM.ExtendedStatsBarRows.ToString(), p = standardRowsPicker.SelectedItem.ToString();
                    int StandardRows = Convert.ToInt32(p);
                    extendedRowsPicker.Items.Clear();
                    // Offers counts from the standard value up to 5; standard "3" gives items 3, 4
                    // and 5.
                    for (int x = StandardRows; x <= 5; x++)
                    {
                        extendedRowsPicker.Items.Add(x.ToString());
                    }
                    // With standard 3 and saved 2, selection moves up to "3"; with saved 4, "4" is
                    // kept.
                    if (StandardRows > Convert.ToInt32(SavedExtendedRows))
                        extendedRowsPicker.SelectedItem = standardRowsPicker.SelectedItem;
                    else
                        extendedRowsPicker.SelectedItem = SavedExtendedRows;
                }
            }
            catch (Exception)
            {
            }
        }
        private void orientationPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            App.SharedApp.SettingsVM.SupportedOrientation = (string)orientationPicker.SelectedItem;
            // Resolves the service on each change and pushes the new orientation to it right after
            // the view model stores it.
            var XFService = Startup.ServiceProvider.GetService<IXFService>();
            XFService.CurrentOrientation = App.SharedApp.SettingsVM.SupportedOrientation;
        }

        private void standardRowsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillExtendedRowsPicker();
        }

        private void extendedRowsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection is null, which Convert.ToInt32 turns into 0.
            App.SharedApp.SettingsVM.ExtendedStatsBarRows = Convert.ToInt32(extendedRowsPicker.SelectedItem);
        }
    }
}
