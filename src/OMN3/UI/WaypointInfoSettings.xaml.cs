/*
 * Lets the user show or hide each waypoint detail, such as distance, bearing or elevation, with
 * one switch per detail. Every switch's Toggled event goes to one handler. The handler reads the
 * switch's binding context as a label, writes the new on/off value to the matching flag on the
 * app-wide settings view model, then asks GPXManager to refresh its columns.
 */
using OMN2.Map;
using OMN3.Converters.Settings;
using OMN3.ViewModels;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaypointInfoSettings : ContentPage
    {
        public WaypointInfoSettings()
        {
            // Builds the controls declared in the page's XAML, which must exist before any switch
            // can raise Toggled.
            InitializeComponent();
        }
        void Handle_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            SettingsViewModel svm = App.SharedApp.SettingsVM;
            // The cast assumes every handled sender is a Switch; any other sender throws
            // InvalidCastException.
            Switch sw = (Switch)sender;

            // The binding context's text picks the flag, so labels must match these cases exactly,
            // including case. For example, toggling the "Bearing" switch on sets DeBearing to
            // true. A null binding context throws, and an unmatched label changes no flag.
            switch (sw.BindingContext.ToString())
            {
                case "Name":
                    svm.DeName = e.Value;
                    break;
                case "Lat Lon":
                    svm.Dewgs84 = e.Value;
                    break;
                case "Position":
                    svm.DeGridPosition = e.Value;
                    break;
                case "Distance":
                    svm.DeDistance = e.Value;
                    break;
                case "Cumulative Distance":
                    svm.DeCumulativeDistance = e.Value;
                    break;
                case "Hidden Distance":
                    svm.DeHiddenDistance = e.Value;
                    break;
                case "Cumulative Hidden Distance":
                    svm.DeCumulativeHiddenDistance = e.Value;
                    break;
                case "Bearing":
                    svm.DeBearing = e.Value;
                    break;
                case "Time":
                    svm.DeTime = e.Value;
                    break;
                case "Elevation":
                    svm.DeEleFormatted = e.Value;
                    break;
                case "Min Height":
                    svm.DeMinHeight = e.Value;
                    break;
                case "Max Height":
                    svm.DeMaxHeight = e.Value;
                    break;
                case "Ascent":
                    svm.DeAscent = e.Value;
                    break;
                case "Descent":
                    svm.DeDescent = e.Value;
                    break;
                case "Total Ascent":
                    svm.DeTotalAscent = e.Value;
                    break;
                case "Total Descent":
                    svm.DeTotalDescent = e.Value;
                    break;
                case "Estimated Time":
                    svm.DeEstimatedTime = e.Value;
                    break;
                case "Cumulative Estimated Time":
                    svm.DeCumulativeEstimatedTime = e.Value;
                    break;
                case "Mag Var - Magnetic Variation":
                    svm.DeMagVar = e.Value;
                    break;
                case "Comment":
                    svm.DeCmt = e.Value;
                    break;
                case "Description":
                    svm.DeDsc = e.Value;
                    break;
                case "Source":
                    svm.DeSrc = e.Value;
                    break;
                case "Symbol":
                    svm.DeSym = e.Value;
                    break;
                case "Type":
                    svm.DeType = e.Value;
                    break;
                // The last two labels set the style flags rather than the De-prefixed detail
                // flags.
                case "Waypoint Style":
                    svm.WpStyle = e.Value;
                    break;
                case "Line Style":
                    svm.LineStyle = e.Value;
                    break;
            }

            // Runs after every toggle, even when no case matched; the null-conditional call does
            // nothing when no refresh callback is assigned.
            GPXManager.RefreshGEColumns?.Invoke();
        }
    }
}
