/*
 * Builds a print settings panel bound to a printing view model, and renders the chosen map area
 * page by page into bitmaps that the view model then prints. CreateAsync builds the panel and
 * awaits InitializeAsync, which loads the XAML, starts the print service, fills the pickers from
 * the view model's lists and wires their change events so that each selection is written back to
 * the view model. Pressing print runs PrintPages, which disables the controls, has a MapImage draw
 * each page rectangle and collects its bitmap. A static semaphore is shared with Callback, which
 * releases it when a page reports progress 101, so the page loop takes a bitmap only after that
 * signal.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using OMN3.Interfaces;
using OMN3.macOS.Map;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3.ViewModels.MyMaps;

using OMN3Core.Interfaces;
using OMN3Core.Utils;

using omn3Functions.Shared.Suppot.Utils;

using SkiaSharp;

using Xamarin.Forms;

using Xamarin.Essentials;

using static omn3Functions.Shared.Essentials.Extensions.CommonStaticFunctionsXF;

namespace OMN3.UI
{
    public partial class PrintPanel : ContentView
    {
        #region ================== Variables ====================
        /// <summary>
        /// Static, so every PrintPanel shares it, with an initial and maximum count of 1.
        /// PrintPages holds it for the whole run, and also uses it as a per-page handshake with
        /// Callback.
        /// </summary>
        static readonly SemaphoreSlim Printing = new SemaphoreSlim(1, 1);

        #endregion ================ Variables ====================

        /// <summary>
        /// Set only in InitializeAsync. Most handlers use it without a null check, so they assume
        /// initialization has finished.
        /// </summary>
        PrintingViewModel printingViewModel;
        /// <summary>
        /// Private, so callers must go through CreateAsync and get a panel whose asynchronous setup
        /// has already been awaited.
        /// </summary>
        private PrintPanel() { }


        #region ================= Initialization ==================

        /// <summary>
        /// Order matters here: item sources first, then change handlers, then selected items. That
        /// way each picker can resolve its selection, and the handlers see every initial
        /// assignment.
        /// </summary>
        private async Task<PrintPanel> InitializeAsync()
        {
            try
            {
                InitializeComponent();         // xaml loading and binding

                // The print service is initialised before its view model is requested, so the
                // lists read below come from the initialised service.
                await Startup.ServiceProvider.GetService<IPrintService>().InitAsync();

                printingViewModel = Startup.ServiceProvider.GetService<IPrintService>().GetPrintingViewModel();
                this.BindingContext = printingViewModel;                               // link to viewmodel, sets defaults

                // Only the OverlapEnabled property is acted on, in
                // PrintingViewModel_PropertyChanged.
                printingViewModel.PropertyChanged += PrintingViewModel_PropertyChanged;

                PickerPrinter.ItemsSource = printingViewModel.Printers;                // create list
                PickerOrientation.ItemsSource = printingViewModel.Orientations;        // create list
                PickerMapType.ItemsSource = printingViewModel.MapTypesToPrint;         // create list
                PickerZoom.ItemsSource = printingViewModel.Zooms;                      // create list
                PickerScale.ItemsSource = printingViewModel.Scales;                    // create list
                PickerPageLayout.ItemsSource = printingViewModel.PageLayouts;          // create list
                PickerOverlap.ItemsSource = printingViewModel.Overlaps;                // create list

                PickerPrinter.SelectedIndexChanged += PickerPrinter_SelectedIndexChanged;                 // links list change to viewmodel
                PickerOrientation.SelectedIndexChanged += PickerOrientation_SelectedIndexChanged;         // links list change to viewmodel
                PickerMapType.SelectedIndexChanged += PickerMapType_SelectedIndexChanged;                 // links list change to viewmodel
                PickerZoom.SelectedIndexChanged += PickerZoom_SelectedIndexChanged;                       // links list change to viewmodel
                PickerScale.SelectedIndexChanged += PickerScale_SelectedIndexChanged;                     // links list change to viewmodel
                PickerPageLayout.SelectedIndexChanged += PickerPageLayout_SelectedIndexChanged;           // links list change to viewmodel
                PickerOverlap.SelectedIndexChanged += PickerOverlap_SelectedIndexChanged;                 // links list change to viewmodel

                BtnPrint.Clicked += BtnPrint_Clicked;

                // The handlers are already attached, so any assignment that changes a picker's
                // index raises SelectedIndexChanged and writes the same string back into the view
                // model.
                PickerPrinter.SelectedItem = printingViewModel.SelectedPrinter;                // set list selected index - complete after sources assigned (above)
                PickerOrientation.SelectedItem = printingViewModel.SelectedOrientation;        // set list selected index - complete after sources assigned (above)
                PickerMapType.SelectedItem = printingViewModel.SelectedMapTypeToPrint;         // set list selected index - complete after sources assigned (above)
                PickerZoom.SelectedItem = printingViewModel.SelectedZoom;                      // set list selected index - complete after sources assigned (above)
                PickerScale.SelectedItem = printingViewModel.SelectedScale;                    // set list selected index - complete after sources assigned (above)
                PickerPageLayout.SelectedItem = printingViewModel.SelectedPageLayout;          // set list selected index - complete after sources assigned (above)
                PickerOverlap.SelectedItem = printingViewModel.SelectedOverlap;                // set list selected index - complete after sources assigned (above)

                // Attached after the pickers are set up. The scale and zoom visibility is switched
                // only by later changes to this checkbox, not during initialization.
                ChkPrintToScale.CheckedChanged += ChkPrintToScale_CheckedChanged;
            }
            catch (Exception ex)
            {
                // LoggingHelper.LogException returns the exception it logs, so the error is
                // recorded and then rethrown to the caller; every handler below repeats this
                // pattern.
                throw LoggingHelper.LogException(ex);
            }
            return this;
        }

        /// <summary>
        /// The returned task completes with the same panel once InitializeAsync has finished, or
        /// faults with the logged exception.
        /// </summary>
        public static Task<PrintPanel> CreateAsync()
        {
            var ret = new PrintPanel();
            return ret.InitializeAsync();
        }

        #endregion ================ Initialization ==================



        #region ==================== Events ======================

        /// <summary>
        /// Keeps the overlap picker's enabled state in step with the view model's OverlapEnabled
        /// flag; other property changes are ignored.
        /// </summary>
        private void PrintingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "OverlapEnabled") PickerOverlap.IsEnabled = printingViewModel.OverlapEnabled;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Copies the checkbox value into PrintToScale and swaps which control pair is shown:
        /// checked shows the scale picker and its label, unchecked shows the zoom picker and its
        /// label.
        /// </summary>
        private void ChkPrintToScale_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                printingViewModel.PrintToScale = e.Value;

                PickerScale.IsVisible = LblScale.IsVisible = e.Value;
                PickerZoom.IsVisible = LblZoom.IsVisible = !e.Value;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// An async void handler, so an exception rethrown here goes to the synchronization context
        /// rather than back to the button. PrintPages catches most errors itself.
        /// </summary>
        private async void BtnPrint_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PrintPages();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Does nothing if called before InitializeAsync has assigned the view model.
        /// </summary>
        public void Refresh()
        {
            try
            {
                printingViewModel?.Refresh();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Each picker handler below copies the selected item's string form into the matching view
        /// model property.
        /// </summary>
        private void PickerOrientation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedOrientation = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        private void PickerOverlap_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedOverlap = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        private void PickerPageLayout_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedPageLayout = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        private void PickerZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedZoom = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        private void PickerScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedScale = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        /// <summary>
        /// TrimStart removes every leading asterisk, so "*X" and "**X" both become "X".
        /// </summary>
        private void PickerMapType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The current map is listed with a leading "*".
                printingViewModel.SelectedMapTypeToPrint = (sender as Picker).SelectedItem.ToString().TrimStart('*');
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        private void PickerPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                printingViewModel.SelectedPrinter = (sender as Picker).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        #endregion ==================== Events ======================



        #region ==================== Printing ====================
        /// <summary>
        /// The array is sized from Pages() before the loop, and Callback reads its Length as the
        /// page total shown in the progress label.
        /// </summary>
        private async Task PrintPages()
        {
            ShowProgressbar();

            printingViewModel.iBitmaps = new SKBitmap[printingViewModel.Pages()];

            bool gateHeld = false;

            try
            {
                // This check only logs; execution carries on to the lookup below either way.
                if (Startup.ServiceProvider == null || printingViewModel.SelectedMapTypeToPrint == null || printingViewModel.Rectangles == null)
                {
                    LoggingHelper.LogException(new Exception("Printing not set"));
                }

                // The map type name, already stripped of any leading "*", is resolved once to an
                // id that is used for every page.
                var mapTypeId = await Startup.ServiceProvider.GetService<IMapTypeService>()?.GetMapTypeIdAsync(printingViewModel.SelectedMapTypeToPrint);

                // The printable paper width and height are given to each page image as its pixel
                // size.
                double[] paperPixelSizes = { StaticDataNew.PrintablePaperSizeW, StaticDataNew.PrintablePaperSizeH };

                // First acquire: the count drops from 1 to 0, and gateHeld records it so that
                // finally can release it on failure.
                await Printing.WaitAsync();
                gateHeld = true;

                for (int i = 0; i < printingViewModel.Pages(); i++)
                {
                    using (var mapImage = new MapImage(Callback, i))
                    {
                        var rect = printingViewModel.Rectangles[i];

                        await mapImage.CreateImageAsync(rect, paperPixelSizes, mapTypeId, true, ChkGridLines.IsChecked, ChkGridNumbers.IsChecked);

                        // Blocks until Callback releases the gate on a progress of 101, then holds
                        // it again. For three pages the count goes 0, 1 (page 1 done), 0, 1, 0, 1,
                        // 0, and the release below returns it to 1.
                        await Printing.WaitAsync();

                        printingViewModel.iBitmaps[i] = mapImage.GetSKBitmap();
                    }
                }

                // Released before printing, and gateHeld is cleared so that finally does not
                // release a second time; releasing a full SemaphoreSlim(1,1) throws
                // SemaphoreFullException.
                Printing.Release();
                gateHeld = false;

                // Runs only after every page bitmap is stored. The bitmaps are disposed and the
                // array is cleared only after it returns.
                printingViewModel.Print2();

                LblProgress.Text = "";

                HideProgressbar();

                if (printingViewModel?.iBitmaps?.Length > 0)
                {
                    // Null-conditional dispose skips any slot that was never filled.
                    foreach (var bitmap in printingViewModel?.iBitmaps)
                    {
                        bitmap?.Dispose();
                    }
                }

                printingViewModel.iBitmaps = null;

                printingViewModel.Reset();

                paperPixelSizes = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex1)
            {
                // Any failure other than cancellation shows a message and is logged instead of
                // being rethrown.
                await MessageBoxShared.ShowAsync("Printing Failed. Please try again.", "Printing Failed.");

                LoggingHelper.LogException(ex1, "Printing Failed. Please try again.");
            }
            finally
            {
                // Releases only if this run still holds the gate, so a failure mid-loop does not
                // leave later print runs blocked on WaitAsync.
                if (gateHeld) Printing.Release();

                HideProgressbar();
            }
        }

        /// <summary>
        /// Reports progress for a zero-based page index given to MapImage. Computation happens on
        /// the calling thread, and the label is updated on the main thread.
        /// </summary>
        void Callback(int page, int progress)
        {
            try
            {
                // Read now: once the last page is done, PrintPages prints and drops the array
                // before the label is updated.
                var pages = printingViewModel.iBitmaps.Length;

                // A progress of 101 marks the page as finished: it is displayed as 100 % and
                // releases the gate that PrintPages awaits inside its loop.
                if (progress == 101)
                {
                    progress = 100;

                    Printing.Release();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips the update once PrintPages has cleared the array, so a late call
                    // cannot rewrite the emptied label.
                    if (printingViewModel?.iBitmaps == null) return;

                    // The page is shown one-based. For example, page 0 of a three-page run at 101
                    // reads "Preparing image for printing 1 of 3 ( 100 % )".
                    printingViewModel.LabelText = "Preparing image for printing " + (++page).ToString() + " of " + pages.ToString() + " ( " + progress.ToString() + " % )";
                    LblProgress.Text = printingViewModel?.LabelText;
                });
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Disables every input while pages are rendered, so settings cannot change mid-run, and
        /// shows the progress label.
        /// </summary>
        void ShowProgressbar()
        {
            try
            {
                PickerMapType.IsEnabled = false;
                PickerOrientation.IsEnabled = false;
                PickerOverlap.IsEnabled = false;
                PickerPageLayout.IsEnabled = false;
                PickerPrinter.IsEnabled = false;
                PickerZoom.IsEnabled = false;
                PickerScale.IsEnabled = false;
                BtnPrint.IsEnabled = false;
                BtnPageSetup.IsEnabled = false;
                ChkPrintToScale.IsEnabled = false;
                ChkGridLines.IsEnabled = false;
                ChkGridNumbers.IsEnabled = false;

                LblProgress.IsVisible = true;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        /// <summary>
        /// Re-enables the same controls that ShowProgressbar disables and hides the progress label;
        /// PrintPages calls it on success and again in finally.
        /// </summary>
        void HideProgressbar()
        {
            try
            {
                PickerMapType.IsEnabled = true;
                PickerOrientation.IsEnabled = true;
                PickerOverlap.IsEnabled = true;
                PickerPageLayout.IsEnabled = true;
                PickerPrinter.IsEnabled = true;
                PickerZoom.IsEnabled = true;
                PickerScale.IsEnabled = true;
                BtnPrint.IsEnabled = true;
                BtnPageSetup.IsEnabled = true;
                ChkPrintToScale.IsEnabled = true;
                ChkGridLines.IsEnabled = true;
                ChkGridNumbers.IsEnabled = true;

                LblProgress.IsVisible = false;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        void PageSetup()
        {
        }

        /// <summary>
        /// Forwards the tap to PageSetup, inside the same log-and-rethrow pattern as the other
        /// handlers.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PageSetup();
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        #endregion ==================== Printing ====================
    }
}
