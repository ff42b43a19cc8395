/*
 * Shows a waypoint's details: the constructor stores the waypoint in a static property that serves
 * as the binding source, then lists in a fixed order the field labels whose flags in
 * StaticSettings.ColVisible are set. Edit resolves an edit window from the service provider and
 * shows it. Goto raises OnGoto.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OMN2.Map;
using OMN3.Util;
using OMN3Core.Interfaces.CoreWindows;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaypointDetails : ContentPage
    {
        private readonly string[] _visibleKeys; // Defines order of items displayed in ListView
        private readonly string[] _allKeys = { "Name", "Lat Lon", "Position", "Distance", "Cumulative Distance", "Hidden Distance", "Cumulative Hidden Distance", "Bearing", "Time", "Elevation", "Min Height", "Max Height", "Ascent", "Descent", "Total Ascent", "Total Descent", "Estimated Time", "Cumulative Estimated Time", "Mag Var - Magnetic Variation", "Comment", "Description", "Source", "Symbol", "Type", "Waypoint Style", "Line Style" };
        
        public WaypointDetails(Waypoint waypoint)
        {
            InitializeComponent();
            SelectedWaypointPoint = waypoint; 
            BindingContext = SelectedWaypointPoint; // BindingContext is the source object of all the bindings
            // Flags match labels by index, and only the shorter array is scanned, so a null flag
            // array gives an empty list. Example: flags true, false, true give "Name" and
            // "Position".
            var x = StaticSettings.ColVisible != null ? StaticSettings.ColVisible.Length : 0;
            Array.Resize(ref _visibleKeys, x);
            var z = 0;
            for (var i = 0; i < _allKeys.Length && i < x; i++)
            {
                if (!StaticSettings.ColVisible[i]) continue;
                _visibleKeys[z] = _allKeys[i];
                z++;
            }
            // Trims the unused slots so the list shows no null entries.
            Array.Resize(ref _visibleKeys, z);

            listView.ItemsSource = _visibleKeys;
        }

        /// <summary>
        /// Static, so each new page replaces the waypoint seen by every instance.
        /// </summary>
        public static Waypoint SelectedWaypointPoint { get; set; }
                
        // Called when the Edit button is tapped
        private void EditTapped(object sender, EventArgs e)
        {
            var editWaypointWindow = Startup.ServiceProvider.GetService<IEditWaypointWindow>();
            editWaypointWindow.Show();
        }

        // Called when the Goto button is tapped
        private void GotoTapped(object sender, EventArgs e)
        {
            // Nothing happens when no handler is attached.
            OnGoto?.Invoke();
        }

        public GotoDelegate OnGoto;
    }
}
