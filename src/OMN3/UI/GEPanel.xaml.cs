/*
 * A Xamarin.Forms view that shows a GEGrid's content inside StkGMMain and binds to a new
 * DEViewModel. Its refresh delegates forward to GPXManager, and Dispose tears the grid down.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using OMN3.ViewModels;

namespace OMN3.UI {
    public partial class GEPanel : ContentView {

        GEGrid geGrid;
        DEViewModel deViewModel;

        /// <summary>
        /// Refresh the panel's grid and info panel; they follow GPXManager's refreshes.
        /// </summary>
        public static System.Func<System.Threading.Tasks.Task> RefreshGEGrid => OMN2.Map.GPXManager.RefreshGEGrid;
        public static System.Func<System.Threading.Tasks.Task> RefreshGEInfo => OMN2.Map.GPXManager.RefreshGEInfo;
      
        public GEPanel() {

            InitializeComponent();

            this.deViewModel = new DEViewModel();

            geGrid = new GEGrid();

            // Only the grid's Content view is attached, so the GEGrid object itself must be kept
            // in geGrid for later disposal.
            StkGMMain.Children.Add(geGrid.Content);

            BindingContext = this.deViewModel;
        }

        public void Dispose()
        {
            this.StkGMMain?.Children?.Clear();

            // Disposal is queued on the main thread, so geGrid is still set when Dispose returns.
            MainThread.BeginInvokeOnMainThread(() => {
                geGrid.Dispose();
                geGrid = null;
            });
        }
    
        public void CloseBottomPanelTapped(object sender, EventArgs e)
        {
        }
    }
}
