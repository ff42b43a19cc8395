/*
 * Backs the main map screen: it formats the cursor position text with an optional height and route
 * statistics, holds the zoom level, and builds a drop-down of map types that cover the current map
 * centre. Opening the drop-down runs MapsDropDownOpenedCommand, which calls SetRelatedMaps. That
 * method gets names ordered by scale from GetMapsAtCurrentLocation, publishes them as RelatedMaps
 * and selects the current map type's full name. When SetRelatedMapsSelected receives "Manage
 * Maps", it resets the list to the current map and opens the maps window. Map state comes from the
 * shared StaticDataNew.Map, and services are resolved from Startup.ServiceProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2.ViewModels;
using OMN3;
using OMN3.Commands;
using OMN3.Map;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor; its ItemStatsString is appended to the cursor text
        /// only while a route is being plotted.
        /// </summary>
        StatisticsViewModel _statisticsViewModel;

        public MainViewModel()
        {
            try
            {
                // The list is rebuilt every time the drop-down opens, so it reflects the map
                // centre at that moment rather than when the view model was created.
                MapsDropDownOpenedCommand = new RelayCommand(async () =>
                {
                    await SetRelatedMaps();
                });
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

            _statisticsViewModel = Startup.ServiceProvider.GetService<StatisticsViewModel>();
        }

        public ICommand MapsDropDownOpenedCommand { get; set; }

        #region MousePositionText

        /// <summary>
        /// Converts the point to StaticSettings.Datum for display and looks up its height. It
        /// builds "position | height", or just the position when no height comes back.
        /// </summary>
        public async Task MousePositionChanged(GPGrid_WGS84 wgs84, bool showStats = true)
        {
            try
            {
                IGP genericWGS84 = wgs84.ConvertToGeneric(StaticSettings.Datum);
                var height = await HeightsAccesor.GetHeight(new wgs84Pt(wgs84.longitudeValue, wgs84.latitudeValue));

                if (height == null)
                    MousePositionText = genericWGS84.ToString();
                else
                    MousePositionText = genericWGS84.ToString() + " | " + DisplayStrings.Height(height);

                // All three conditions must hold; with stats "S" the text becomes "position |
                // height\nS", a second line under the position.
                if (showStats && !string.IsNullOrEmpty(_statisticsViewModel.ItemStatsString) && StaticDataNew.PlottingRoute)
                    MousePositionText = string.Format("{0}\n{1}", MousePositionText, _statisticsViewModel.ItemStatsString);

                genericWGS84 = null;
            }
            catch (Exception ex)
            {
                // Errors here are logged but not rethrown, unlike the other methods in this class;
                // the text is blanked so a stale position is not left on screen.
                MousePositionText = "";
                LoggingHelper.LogException(ex);
            }
        }

        private string _MousePositionText;

        public string MousePositionText
        {
            get { return _MousePositionText; }
            private set
            {
                SetProperty(ref _MousePositionText, value);
            }
        }

        #endregion MousePositionText

        #region Zoom

        private double _Zoom;

        public double Zoom
        {
            get { return _Zoom; }
            set
            {
                SetProperty(ref _Zoom, value);
            }
        }

        #endregion Zoom

        #region SelectedMap

        private List<string> _RelatedMaps;

        public List<string> RelatedMaps
        {
            get { return _RelatedMaps; }
            private set
            {
                SetProperty(ref _RelatedMaps, value);
            }
        }

        private string _RelatedMapsSelected;

        /// <summary>
        /// Has no setter; the value changes only through SetRelatedMapsSelected, so the "Manage
        /// Maps" entry is never stored as the selection.
        /// </summary>
        public string RelatedMapsSelected
        {
            get
            {
                return _RelatedMapsSelected;
            }
        }

        private async Task SetRelatedMapsSelected(string value)
        {
            try
            {
                // "Manage Maps" acts as an action rather than a map: the list is first reset to
                // the current map, which also re-selects it, and then the maps window is shown.
                if (value == "Manage Maps")
                {
                    await SetCurrentMapTypeToDropDown();

                    var myMapsWindowInstance = serviceLocator.GetService<IMyMapsWindow>();
                    await myMapsWindowInstance.ShowAsync();
                }
                else
                {
                    // The property name is passed explicitly because this runs outside the
                    // property's own accessor.
                    SetProperty(ref _RelatedMapsSelected, value, nameof(RelatedMapsSelected));
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Leaves RelatedMaps unchanged when GetMapsAtCurrentLocation returns null or an empty
        /// list. Otherwise it replaces the list and, if a map type is set, selects that type's
        /// plain full name.
        /// </summary>
        public async Task SetRelatedMaps()
        {
            try
            {
                var maps = await GetMapsAtCurrentLocation();
                if (maps != null && maps.Count > 0)
                {
                    RelatedMaps = maps;

                    if (StaticDataNew.Map.MapTypeId > 0)
                    {
                        var mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();
                        string longMapName = await mapTypeService.FullNameAsync(StaticDataNew.Map.MapTypeId);
                        await SetRelatedMapsSelected(longMapName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        #endregion SelectedMap

        public string SelectedMap { get; set; }

        /// <summary>
        /// Does nothing when the map has no centre or MapTypeId is zero or negative. Otherwise the
        /// drop-down holds only the current map's long name, which is then selected.
        /// </summary>
        public async Task SetCurrentMapTypeToDropDown()
        {
            try
            {
                GPGrid_WGS84 current = await StaticDataNew.Map.GetCentreAsync();

                if (current == null || StaticDataNew.Map.MapTypeId <= 0)
                    return;

                string longMapName = TelreTra.Maps.MapTypes.MapTypeLongName(StaticDataNew.Map.MapTypeId);
                RelatedMaps = new List<string>() { longMapName };

                await SetRelatedMapsSelected(longMapName);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no map, no centre or no positive
        /// MapTypeId, so callers must check for both. Otherwise it collects coverage IDs at the map
        /// location and skips IDs with no full name. The current type gets a "*" prefix, and its
        /// plain name is stored in SelectedMap.
        /// </summary>
        public async Task<List<string>> GetMapsAtCurrentLocation()
        {
            try
            {
                // The null check on Map comes first so the short-circuit avoids calling
                // GetCentreAsync on a missing map.
                if (StaticDataNew.Map != null && await StaticDataNew.Map.GetCentreAsync() != null && StaticDataNew.Map.MapTypeId > 0)
                {
                    var mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();
                    Location location = await StaticDataNew.Map.GetLocation();
                    wgs84Pt wgs84 = location.WGS84Pt;
                    var mapTypeIds = Startup.ServiceProvider.GetService<IMyCoverageService>().MapsTypIdsAtLocation(wgs84);
                    // Scale is kept only for sorting; the caller receives names alone.
                    var namesList = new List<(string Name, float Scale)>();

                    foreach (int mapTypeId in mapTypeIds)
                    {
                        string mapName = await mapTypeService.FullNameAsync(mapTypeId);
                        float scale = await mapTypeService.ScaleAsync(mapTypeId);

                        if (mapName != null)
                        {
                            if (mapTypeId == StaticDataNew.Map.MapTypeId)
                            {
                                namesList.Add(("*" + mapName, scale));
                                SelectedMap = mapName;
                            }
                            else
                            {
                                namesList.Add((mapName, scale));
                            }
                        }
                    }
                    // Smallest scale first, then by name: scales 25000 "B", 50000 "A" and 25000
                    // "A" come out as "A" (25000), "B", "A" (50000).
                    var orderedList = namesList.OrderBy(x => x.Scale).ThenBy(x => x.Name);
                    return orderedList.Select(x => x.Name).ToList<string>();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
    }
}
