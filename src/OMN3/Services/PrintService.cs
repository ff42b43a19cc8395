/*
 * Holds a single PrintingViewModel and a visibility flag for printing, registered with the
 * Xamarin.Forms dependency service. InitAsync must run first: until it creates the view model, the
 * other calls do nothing or return null. GetRectangles serves page rectangles only while
 * SetVisible(true) is in effect.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using OMN3.ViewModels.MyMaps;
using OMN3.Interfaces;

using omn3Functions.Shared.Suppot.Utils;
using OMN3Core.OGrids;
using TelreTra.OGrids;

[assembly: Xamarin.Forms.Dependency(typeof(OMN3.Services.PrintService))]
namespace OMN3.Services
{
    public class PrintService : IPrintService
    {
        /// <summary>
        /// Gates GetRectangles; it is false by default, so rectangles stay hidden until
        /// SetVisible(true) is called.
        /// </summary>
        bool isVisible;

        PrintingViewModel printingViewModel;

        public List<OPointRect> GetRectangles()
        {
            try
            {
                if (!isVisible)
                    return null;

                var rects = printingViewModel?.Rectangles;

                // The recalculation is started but not awaited, so this call still returns null. A
                // later call can pick up the rectangles once the view model has filled them.
                if (rects == null)
                    printingViewModel?.UpdatePageCalculationsAsync();

                return rects;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public async Task CalculateRectanglesAsync()
        {
            try
            {
				// There is nothing to calculate before InitAsync has created the view model.
				if (printingViewModel == null)
					return;
                await printingViewModel?.UpdatePageCalculationsAsync();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public void Reset()
        {
            try
            {
                printingViewModel?.Reset();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public void Refresh()
        {
            try
            {
                printingViewModel?.Refresh();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public async Task InitAsync()
        {
            try
            {
                // Creates the view model once; later calls keep the existing instance and its
                // state.
                printingViewModel = printingViewModel ?? await PrintingViewModel.CreateAsync();
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public PrintingViewModel GetPrintingViewModel()
        {
            try
            {
                return printingViewModel;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public void SetVisible(Boolean isVisible)
        {
            try
            {
                this.isVisible = isVisible;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        public Boolean GetIsVisible()
        {
            try
            {
                return isVisible;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }
    }
}
