using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids.GPs;
using OMN2.Models;
using OMN3.Azure;
using OMN3.Models;
using OMN3.Services;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Interfaces;
using OMN3Core.Models;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Cart = OMN3.UI.Cart;
using IconManager = OMN3.Services.IconManager;
using LineStyle = OMN2.Models.LineStyle;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The settings pages' view model. Every setting lives in StaticSettings; a change made here is
    /// written there, announced, and saved to Settings.xml.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Order of the waypoint information columns, as in StaticSettings.ColVisible and the
        /// waypoint information page.
        /// </summary>
        private enum InfoColumn
        {
            /// <summary>
            /// Each member's integer value is its index into StaticSettings.ColVisible, so Name is
            /// 0 and LineStyle is 25. Add new columns only at the end. Inserting or reordering
            /// members makes every saved flag after that point show a different column.
            /// </summary>
            Name, Wgs84, GridPosition, Distance, CumulativeDistance, HiddenDistance, CumulativeHiddenDistance,
            Bearing, Time, EleFormatted, MinHeight, MaxHeight, Ascent, Descent, TotalAscent, TotalDescent,
            EstimatedTime, CumulativeEstimatedTime, MagVar, Cmt, Dsc, Src, Sym, Type, WpStyle, LineStyle
        }

        /// <summary>
        /// This text is saved as the icon name when no icon is chosen, and the checkbox values
        /// compare against it. Changing it stops names saved earlier from matching.
        /// </summary>
        private const string NoIcon = "No Icon";

        /// <summary>
        /// Each item's Index equals its position in this list. SelectedCoordinateCombo reads
        /// entries by position and stores by Index, so both must change together.
        /// </summary>
        private readonly List<ComboItem> _coordinateCombo = new List<ComboItem>
        {
            new ComboItem("National Grid Great Britain", 0),
            new ComboItem("UTM", 1),
            new ComboItem("Latitude / Longitude", 2),
            new ComboItem("National Grid Ireland", 3),
            new ComboItem("Lambert93 France", 4),
        };

        // Digits kept by a grid reference, in the order of the precision picker: 1 m down to 100 km.
        private readonly List<int> _precision = new List<int> { 12, 10, 8, 6, 4, 2 };

        /// <summary>
        /// These are null until InitDefaultIcons has run.
        /// </summary>
        private MelvatraIcon _defaultWpIcon;
        private MelvatraIcon _defaultRtIcon;
        private MelvatraIcon _defaultTkIcon;
        private MelvatraIcon _defaultGpsIcon;
        private bool _isSyncRunning;

        public SettingsViewModel()
        {
            SubscriptionsLink = new Command(async () => await Launcher.OpenAsync(new Uri("https://www.melvatra.example/")));
            SubscriptionsStore = new Command(async () => await OpenCartAsync());
            // ExecuteEstimatedTimeSyncProfiles catches and logs every exception.
            EstimatedTimeSyncPofiles = new Command(async () => await ExecuteEstimatedTimeSyncProfiles());
        }

        /// <summary>
        /// The entries of the settings menu; the settings page opens a page by this text.
        /// </summary>
        public string[] Items { get; } =
        {
            "Units",
            "Coordinates",
            "Editing",
            "Main Map Screen",
            "Styles / Icons",
            "Waypoint Information",
            "GPS Marker and Tracks",
            "Estimated Time",
            "My Account",
            "My Subscriptions",
            "Data",
            "Managers",
            "Reset",
            "Email Support",
            "Privacy Policy",
            "About"
        };

        /// <summary>
        /// Re-reads the default icons and announces every property, so pages show settings changed
        /// elsewhere, for example a default icon picked in the icon manager.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                // The icons are looked up before the announcement so bound pages read the new
                // ones.
                await InitDefaultIcons();
                RaisePropertyChanged(string.Empty);
            }
            catch (Exception ex)
            {
                // The failure is logged and thrown on to the caller.
                throw ex.LogException();
            }
        }

        #region Saving

        /// <summary>
        /// Stores a changed setting, announces it and saves the settings file.
        /// </summary>
        private bool Store<T>(T current, T value, Action<T> store, [CallerMemberName] string propertyName = "")
        {
            // object.Equals also handles nulls. An unchanged value raises nothing and saves
            // nothing. The result tells callers whether to announce the properties that depend on
            // this one.
            if (Equals(current, value))
                return false;
            // The value is stored before the change is announced, so handlers that read the getter
            // see the new value. The file is saved last.
            store(value);
            RaisePropertyChanged(propertyName);
            Save();
            return true;
        }

        /// <summary>
        /// This is fire-and-forget. Setters do not wait for the file, and a failed save is only
        /// logged. Each change starts its own save without waiting for the ones before it.
        /// </summary>
        private async void Save()
        {
            try
            {
                await StaticSettings.SaveAsync();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

        #endregion

        #region Units and map screen

        /// <summary>
        /// True for kilometres, false for miles.
        /// </summary>
        public bool UnitsDistanceImperialInverted
        {
            get => StaticSettings.UnitsDistanceImperialInverted;
            set
            {
                if (Store(StaticSettings.UnitsDistanceImperialInverted, value, v => StaticSettings.UnitsDistanceImperialInverted = v))
                {
                    // The unit labels are announced only when the distance unit really changed.
                    RaisePropertyChanged(nameof(DistanceString));
                    RaisePropertyChanged(nameof(EstimatedTimeSpeedUnit));
                }
            }
        }

        /// <summary>
        /// True for metres, false for feet.
        /// </summary>
        public bool UnitsHeightImperialInverted
        {
            get => StaticSettings.UnitsHeightImperialInverted;
            set
            {
                // The altitude unit label follows the height unit, so it is announced only on a
                // real change.
                if (Store(StaticSettings.UnitsHeightImperialInverted, value, v => StaticSettings.UnitsHeightImperialInverted = v))
                    RaisePropertyChanged(nameof(EstimatedTimeAltitudeUnit));
            }
        }

        public string SupportedOrientation
        {
            get => StaticSettings.SupportedOrientation;
            set => Store(StaticSettings.SupportedOrientation, value, v => StaticSettings.SupportedOrientation = v);
        }

        public int StandardStatsBarRows
        {
            get => StaticSettings.StandardStatsBarRows;
            set => Store(StaticSettings.StandardStatsBarRows, value, v => StaticSettings.StandardStatsBarRows = v);
        }

        public int ExtendedStatsBarRows
        {
            get => StaticSettings.ExtendedStatsBarRows;
            set => Store(StaticSettings.ExtendedStatsBarRows, value, v => StaticSettings.ExtendedStatsBarRows = v);
        }

        #endregion

        #region Coordinates

        public List<ComboItem> CoordinateCombo => _coordinateCombo;

        public ComboItem SelectedCoordinateCombo
        {
            get
            {
                // All three Irish datums show as entry 3. Any datum not listed, OSGB included,
                // shows as entry 0.
                switch (StaticSettings.Datum)
                {
                    case GPDatum.UTM:
                        return _coordinateCombo[1];
                    case GPDatum.WGS84:
                        return _coordinateCombo[2];
                    case GPDatum.NatGridIreland:
                    case GPDatum.OSI:
                    case GPDatum.OSILatLon:
                        return _coordinateCombo[3];
                    case GPDatum.Lambert93:
                        return _coordinateCombo[4];
                    default:
                        return _coordinateCombo[0];
                }
            }
            set
            {
                // value.Index below would throw on a null selection, so a null selection leaves
                // the datum as it was.
                if (value == null)
                    return;

                GPDatum datum;
                // Entry 3 always stores NatGridIreland, so setting it again replaces a saved OSI
                // or OSILatLon datum. Any index other than 1 to 4 stores OSGB.
                switch (value.Index)
                {
                    case 1: datum = GPDatum.UTM; break;
                    case 2: datum = GPDatum.WGS84; break;
                    case 3: datum = GPDatum.NatGridIreland; break;
                    case 4: datum = GPDatum.Lambert93; break;
                    default: datum = GPDatum.OSGB; break;
                }

                // The five visibility flags and the example all come from the datum, so they are
                // announced only when it really changed.
                if (Store(StaticSettings.Datum, datum, v => StaticSettings.Datum = v))
                {
                    RaisePropertyChanged(nameof(NationGridGreatBritainVisible));
                    RaisePropertyChanged(nameof(NationGridIrelandVisible));
                    RaisePropertyChanged(nameof(UtmVisible));
                    RaisePropertyChanged(nameof(LatitudeLongitudeVisible));
                    RaisePropertyChanged(nameof(Lambert93FranceVisible));
                    RaisePropertyChanged(nameof(DisplayExample));
                }
            }
        }

        /// <summary>
        /// These read the getter above, so exactly one of them is true at a time.
        /// </summary>
        public bool NationGridGreatBritainVisible => SelectedCoordinateCombo.Index == 0;
        public bool UtmVisible => SelectedCoordinateCombo.Index == 1;
        public bool LatitudeLongitudeVisible => SelectedCoordinateCombo.Index == 2;
        public bool NationGridIrelandVisible => SelectedCoordinateCombo.Index == 3;
        public bool Lambert93FranceVisible => SelectedCoordinateCombo.Index == 4;

        public List<int> Precision => _precision;

        /// <summary>
        /// Each coordinate format setting announces DisplayExample again after a real change, so
        /// the page reads the example afresh.
        /// </summary>
        public int OsgbPrecision
        {
            get => StaticSettings.OsgbPrecision;
            set { if (Store(StaticSettings.OsgbPrecision, value, v => StaticSettings.OsgbPrecision = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public bool OsgbUsePrefixLetters
        {
            get => StaticSettings.OsgbUsePrefixLetters;
            set { if (Store(StaticSettings.OsgbUsePrefixLetters, value, v => StaticSettings.OsgbUsePrefixLetters = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public bool OsgbUseSpaces
        {
            get => StaticSettings.OsgbUseSpaces;
            set { if (Store(StaticSettings.OsgbUseSpaces, value, v => StaticSettings.OsgbUseSpaces = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public int IngPrecision
        {
            get => StaticSettings.IngPrecision;
            set { if (Store(StaticSettings.IngPrecision, value, v => StaticSettings.IngPrecision = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public bool IngUsePrefixLetter
        {
            get => StaticSettings.IngUsePrefixLetter;
            set { if (Store(StaticSettings.IngUsePrefixLetter, value, v => StaticSettings.IngUsePrefixLetter = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public bool IngUseSpaces
        {
            get => StaticSettings.IngUseSpaces;
            set { if (Store(StaticSettings.IngUseSpaces, value, v => StaticSettings.IngUseSpaces = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public int UtmPrecision
        {
            get => StaticSettings.UtmPrecision;
            set { if (Store(StaticSettings.UtmPrecision, value, v => StaticSettings.UtmPrecision = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        public int Lambert93Precision
        {
            get => StaticSettings.Lambert93Precision;
            set { if (Store(StaticSettings.Lambert93Precision, value, v => StaticSettings.Lambert93Precision = v)) RaisePropertyChanged(nameof(DisplayExample)); }
        }

        /// <summary>
        /// The saved map position written in the chosen coordinate format, as the map shows
        /// positions; empty when it cannot be converted.
        /// </summary>
        public string DisplayExample
        {
            get
            {
                try
                {
                    // With no saved map position, a new Location is used.
                    var location = StaticSettings.MapLocation ?? new OMN3.Map.Location();
                    // The constructor is given Y first and X second. Swapping them converts a
                    // different position.
                    var wgs84 = new GPGrid_WGS84(location.WGS84Pt.Y, location.WGS84Pt.X);
                    return "Example: " + wgs84.ConvertToGeneric(StaticSettings.Datum).ToString();
                }
                catch (Exception ex)
                {
                    // The getter is called by bindings, so a conversion failure is logged and an
                    // empty string is returned instead of throwing.
                    ex.LogException();
                    return "";
                }
            }
        }

        #endregion

        #region Waypoint information columns

        private bool GetColumn(InfoColumn aColumn)
        {
            var visible = StaticSettings.ColVisible;
            int i = (int)aColumn;
            // A null array, or one too short for this column, reads as hidden. Columns missing
            // from an older saved array therefore show as off until they are set.
            return visible != null && i < visible.Length && visible[i];
        }

        private void SetColumn(InfoColumn aColumn, bool aValue, [CallerMemberName] string propertyName = "")
        {
            if (GetColumn(aColumn) == aValue)
                return;

            // A null array is treated as empty, and an array shorter than the column's index is
            // grown to StaticSettingsXML.Columns with the new entries false. That count must be
            // larger than the last InfoColumn value (25, for LineStyle), or the write below
            // throws. An array that is already long enough is kept at its length.
            var visible = StaticSettings.ColVisible ?? new bool[0];
            int i = (int)aColumn;
            if (visible.Length <= i)
                Array.Resize(ref visible, StaticSettingsXML.Columns);
            visible[i] = aValue;
            // Array.Resize makes a new array, so the setting must be assigned again. Without this
            // line a grown array would be lost and the change would never reach StaticSettings.
            StaticSettings.ColVisible = visible;
            RaisePropertyChanged(propertyName);
            Save();
        }

        public bool DeName { get => GetColumn(InfoColumn.Name); set => SetColumn(InfoColumn.Name, value); }
        public bool Dewgs84 { get => GetColumn(InfoColumn.Wgs84); set => SetColumn(InfoColumn.Wgs84, value); }
        public bool DeGridPosition { get => GetColumn(InfoColumn.GridPosition); set => SetColumn(InfoColumn.GridPosition, value); }
        public bool DeDistance { get => GetColumn(InfoColumn.Distance); set => SetColumn(InfoColumn.Distance, value); }
        public bool DeCumulativeDistance { get => GetColumn(InfoColumn.CumulativeDistance); set => SetColumn(InfoColumn.CumulativeDistance, value); }
        public bool DeHiddenDistance { get => GetColumn(InfoColumn.HiddenDistance); set => SetColumn(InfoColumn.HiddenDistance, value); }
        public bool DeCumulativeHiddenDistance { get => GetColumn(InfoColumn.CumulativeHiddenDistance); set => SetColumn(InfoColumn.CumulativeHiddenDistance, value); }
        public bool DeBearing { get => GetColumn(InfoColumn.Bearing); set => SetColumn(InfoColumn.Bearing, value); }
        public bool DeTime { get => GetColumn(InfoColumn.Time); set => SetColumn(InfoColumn.Time, value); }
        public bool DeEleFormatted { get => GetColumn(InfoColumn.EleFormatted); set => SetColumn(InfoColumn.EleFormatted, value); }
        public bool DeMinHeight { get => GetColumn(InfoColumn.MinHeight); set => SetColumn(InfoColumn.MinHeight, value); }
        public bool DeMaxHeight { get => GetColumn(InfoColumn.MaxHeight); set => SetColumn(InfoColumn.MaxHeight, value); }
        public bool DeAscent { get => GetColumn(InfoColumn.Ascent); set => SetColumn(InfoColumn.Ascent, value); }
        public bool DeDescent { get => GetColumn(InfoColumn.Descent); set => SetColumn(InfoColumn.Descent, value); }
        public bool DeTotalAscent { get => GetColumn(InfoColumn.TotalAscent); set => SetColumn(InfoColumn.TotalAscent, value); }
        public bool DeTotalDescent { get => GetColumn(InfoColumn.TotalDescent); set => SetColumn(InfoColumn.TotalDescent, value); }
        public bool DeEstimatedTime { get => GetColumn(InfoColumn.EstimatedTime); set => SetColumn(InfoColumn.EstimatedTime, value); }
        public bool DeCumulativeEstimatedTime { get => GetColumn(InfoColumn.CumulativeEstimatedTime); set => SetColumn(InfoColumn.CumulativeEstimatedTime, value); }
        public bool DeMagVar { get => GetColumn(InfoColumn.MagVar); set => SetColumn(InfoColumn.MagVar, value); }
        public bool DeCmt { get => GetColumn(InfoColumn.Cmt); set => SetColumn(InfoColumn.Cmt, value); }
        public bool DeDsc { get => GetColumn(InfoColumn.Dsc); set => SetColumn(InfoColumn.Dsc, value); }
        public bool DeSrc { get => GetColumn(InfoColumn.Src); set => SetColumn(InfoColumn.Src, value); }
        public bool DeSym { get => GetColumn(InfoColumn.Sym); set => SetColumn(InfoColumn.Sym, value); }
        public bool DeType { get => GetColumn(InfoColumn.Type); set => SetColumn(InfoColumn.Type, value); }
        public bool WpStyle { get => GetColumn(InfoColumn.WpStyle); set => SetColumn(InfoColumn.WpStyle, value); }
        public bool LineStyle { get => GetColumn(InfoColumn.LineStyle); set => SetColumn(InfoColumn.LineStyle, value); }

        #endregion

        #region Default icons and styles

        /// <summary>
        /// Looks the saved default icon names up in the icon manager. A route or track point
        /// default of "No Icon" gives the placeholder icon.
        /// </summary>
        public async Task InitDefaultIcons()
        {
            try
            {
                // The lookups run one after another. The fields are all set before any
                // announcement.
                _defaultWpIcon = await IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultWpIcon, true);
                _defaultRtIcon = await IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultRtIcon);
                _defaultTkIcon = await IconManager.GetMelvatraIconfromDisplayName(StaticSettings.DefaultTkIcon);
                _defaultGpsIcon = await IconManager.GetMelvatraIconfromDisplayName(StaticSettings.GpsIcon, true);

                RaisePropertyChanged(nameof(DefaultWpIcon));
                RaisePropertyChanged(nameof(DefaultRtIcon));
                RaisePropertyChanged(nameof(DefaultTkIcon));
                RaisePropertyChanged(nameof(DefaultGpsIcon));
                RaisePropertyChanged(nameof(DefaultWpIconDisplayName));
                RaisePropertyChanged(nameof(DefaultRtIconDisplayName));
                RaisePropertyChanged(nameof(DefaultTkIconDisplayName));
                // The checkbox values read the saved names, not these fields, but are announced so
                // their pages refresh.
                RaisePropertyChanged(nameof(DefaultRoutepointIconCheckBoxValue));
                RaisePropertyChanged(nameof(DefaultTrackpointIconCheckBoxValue));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public MelvatraIcon DefaultWpIcon
        {
            get => _defaultWpIcon;
            set => SetDefaultIcon(ref _defaultWpIcon, value, v => StaticSettings.DefaultWpIcon = v, nameof(DefaultWpIconDisplayName));
        }

        public MelvatraIcon DefaultRtIcon
        {
            get => _defaultRtIcon;
            set => SetDefaultIcon(ref _defaultRtIcon, value, v => StaticSettings.DefaultRtIcon = v, nameof(DefaultRtIconDisplayName));
        }

        public MelvatraIcon DefaultTkIcon
        {
            get => _defaultTkIcon;
            set => SetDefaultIcon(ref _defaultTkIcon, value, v => StaticSettings.DefaultTkIcon = v, nameof(DefaultTkIconDisplayName));
        }

        public MelvatraIcon DefaultGpsIcon
        {
            get => _defaultGpsIcon;
            set => SetDefaultIcon(ref _defaultGpsIcon, value, v => StaticSettings.GpsIcon = v, null);
        }

        private void SetDefaultIcon(ref MelvatraIcon aField, MelvatraIcon aValue, Action<string> aStore, string aDisplayNameProperty, [CallerMemberName] string propertyName = "")
        {
            // Unlike Store, this does not compare with the old value, so every set announces and
            // saves. A null icon is stored as "No Icon".
            aField = aValue;
            aStore(aValue?.DisplayName ?? NoIcon);
            RaisePropertyChanged(propertyName);
            if (aDisplayNameProperty != null)
                RaisePropertyChanged(aDisplayNameProperty);
            // Both checkbox values are announced for every icon, the waypoint and GPS icons
            // included, because they are read from the saved names.
            RaisePropertyChanged(nameof(DefaultRoutepointIconCheckBoxValue));
            RaisePropertyChanged(nameof(DefaultTrackpointIconCheckBoxValue));
            Save();
        }

        /// <summary>
        /// These show the saved names, so a cleared icon shows as "No Icon".
        /// </summary>
        public string DefaultWpIconDisplayName => StaticSettings.DefaultWpIcon;
        public string DefaultRtIconDisplayName => StaticSettings.DefaultRtIcon;
        public string DefaultTkIconDisplayName => StaticSettings.DefaultTkIcon;

        /// <summary>
        /// True when route points are drawn without an icon.
        /// </summary>
        public bool DefaultRoutepointIconCheckBoxValue => StaticSettings.DefaultRtIcon == NoIcon;

        /// <summary>
        /// True when track points are drawn without an icon.
        /// </summary>
        public bool DefaultTrackpointIconCheckBoxValue => StaticSettings.DefaultTkIcon == NoIcon;

        /// <summary>
        /// Turning "no icon" off gives route points the default waypoint icon.
        /// </summary>
        public async Task SetDefaultRoutepointIconCheckBoxValue(bool aNoIcon)
        {
            // Repeated check events with the same value do nothing, so no lookup or save runs.
            if (aNoIcon == DefaultRoutepointIconCheckBoxValue)
                return;
            // The stored name is the DisplayName of the icon returned, or "No Icon" if it is null.
            // Turning "no icon" off uses the saved default waypoint icon name.
            DefaultRtIcon = await IconManager.GetMelvatraIconfromDisplayName(aNoIcon ? NoIcon : StaticSettings.DefaultWpIcon, !aNoIcon);
        }

        public async Task SetDefaultTrackpointIconCheckBoxValue(bool aNoIcon)
        {
            if (aNoIcon == DefaultTrackpointIconCheckBoxValue)
                return;
            DefaultTkIcon = await IconManager.GetMelvatraIconfromDisplayName(aNoIcon ? NoIcon : StaticSettings.DefaultWpIcon, !aNoIcon);
        }

        public ObservableCollection<WpStyle> WpStylesObs => MelvatraStyleManager.WpStylesObs;
        public ObservableCollection<LineStyle> LineStylesObs => MelvatraStyleManager.LineStylesObs;

        public WpStyle DefaultWpIconStyle
        {
            get => MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
            // The style is saved by name, so picking a different style with the same name does
            // nothing. A null style stores a null name.
            set => Store(StaticSettings.DefaultWpIconStyle, value?.Name, v => StaticSettings.DefaultWpIconStyle = v);
        }

        public WpStyle DefaultRtPtIconStyle
        {
            get => MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultRtPtIconStyle);
            set => Store(StaticSettings.DefaultRtPtIconStyle, value?.Name, v => StaticSettings.DefaultRtPtIconStyle = v);
        }

        public WpStyle DefaultTkIconStyle
        {
            get => MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
            set => Store(StaticSettings.DefaultTkIconStyle, value?.Name, v => StaticSettings.DefaultTkIconStyle = v);
        }

        public LineStyle DefaultRtLineStyle
        {
            get => MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
            set => Store(StaticSettings.DefaultRtLineStyle, value?.Name, v => StaticSettings.DefaultRtLineStyle = v);
        }

        public LineStyle DefaultTkLineStyle
        {
            get => MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
            set => Store(StaticSettings.DefaultTkLineStyle, value?.Name, v => StaticSettings.DefaultTkLineStyle = v);
        }

        /// <summary>
        /// Distance between the arrows or markers drawn on a route, in the distance unit.
        /// </summary>
        public double MarkersDistance
        {
            get => StaticSettings.MarkersDistance;
            set => Store(StaticSettings.MarkersDistance, value, v => StaticSettings.MarkersDistance = v);
        }

        public string DistanceString => StaticSettings.UnitsDistanceImperial ? "mi" : "km";

        public bool MarkersShowOnlyOne
        {
            get => StaticSettings.MarkersShowOnlyOne;
            set => Store(StaticSettings.MarkersShowOnlyOne, value, v => StaticSettings.MarkersShowOnlyOne = v);
        }

        public bool ScaleDataOnMap
        {
            get => StaticSettings.ScaleDataOnMap;
            set => Store(StaticSettings.ScaleDataOnMap, value, v => StaticSettings.ScaleDataOnMap = v);
        }

        #endregion

        #region GPS marker and tracks

        public bool GpsUseIcon
        {
            get => StaticSettings.GpsUseIcon;
            set => Store(StaticSettings.GpsUseIcon, value, v => StaticSettings.GpsUseIcon = v);
        }

        public Color GpsIconC
        {
            get => StaticSettings.GpsIconC;
            set => Store(StaticSettings.GpsIconC, value, v => StaticSettings.GpsIconC = v);
        }

        public Color GpsIconR
        {
            get => StaticSettings.GpsIconR;
            set => Store(StaticSettings.GpsIconR, value, v => StaticSettings.GpsIconR = v);
        }

        public int GpsIconSize
        {
            get => StaticSettings.GpsIconSize;
            set => Store(StaticSettings.GpsIconSize, value, v => StaticSettings.GpsIconSize = v);
        }

        public int GpsMetres
        {
            get => StaticSettings.GpsMetres;
            set => Store(StaticSettings.GpsMetres, value, v => StaticSettings.GpsMetres = v);
        }

        public int GpsSeconds
        {
            get => StaticSettings.GpsSeconds;
            set => Store(StaticSettings.GpsSeconds, value, v => StaticSettings.GpsSeconds = v);
        }

        public string GpsBaseFolder
        {
            get => StaticSettings.GpsBaseFolder;
            set => Store(StaticSettings.GpsBaseFolder, value, v => StaticSettings.GpsBaseFolder = v);
        }

        public bool AddAccuracyToTrackPointComment
        {
            get => StaticSettings.AddAccuracyToTrackPointComment;
            set => Store(StaticSettings.AddAccuracyToTrackPointComment, value, v => StaticSettings.AddAccuracyToTrackPointComment = v);
        }

        #endregion

        #region Data

        public bool StreamingEnabled
        {
            get => StaticSettings.StreamingEnabled;
            set => Store(StaticSettings.StreamingEnabled, value, v => StaticSettings.StreamingEnabled = v);
        }

        public bool StreamingOnWiFiOnly
        {
            get => StaticSettings.StreamingOnWiFiOnly;
            set => Store(StaticSettings.StreamingOnWiFiOnly, value, v => StaticSettings.StreamingOnWiFiOnly = v);
        }

        public string MapDataDirectoryText => "Map data directory:";
        public string MapDataDirectory => StaticSettings.PackagesFolder;

        public string UserDataDirectoryText => "User data directory:";
        public string UserDataDirectory => StaticSettings.OMNDir;

        #endregion

        #region Account and subscriptions

        public string Email => StaticSettings.Email;

        /// <summary>
        /// Asks for the account password, logs in to the cloud with it and keeps it in the
        /// settings if the cloud takes it.
        /// </summary>
        public async Task EnterPasswordAsync()
        {
            try
            {
                var password = await MessageBoxShared.ShowInputAsync("Please enter the password for " + StaticSettings.Email + ".", "Enter Password", "", true);
                // A cancelled or empty entry leaves the password and the settings file untouched.
                if (string.IsNullOrEmpty(password))
                    return;

                var previous = StaticSettings.Password;
                // The new password is set and saved before the login check, so the check runs with
                // it in place.
                StaticSettings.Password = password;
                await StaticSettings.SaveAsync();

                // Asks the cloud even when a user is logged in; a refused password is not kept.
                var db = Startup.ServiceProvider.GetService<IDatabaseService>();
                // When no database service is registered, the new password is kept without any
                // check. When the check fails, the earlier password is put back and saved again.
                if (db != null && !await db.MobileUserIsLoggedInAsync())
                {
                    StaticSettings.Password = previous;
                    await StaticSettings.SaveAsync();
                    await MessageBoxShared.ShowAsync("The password could not be used to log in to your Melvatra account.", "Enter Password");
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public ObservableCollection<SubscriptionObject> Subscriptions => MySubscriptions.Subscriptions;

        public bool IsSyncRunning
        {
            get => _isSyncRunning;
            set => SetProperty(ref _isSyncRunning, value);
        }

        public ICommand SubscriptionsLink { get; }
        public ICommand SubscriptionsStore { get; }

        /// <summary>
        /// Syncs the user's subscriptions from the cloud and reloads the list. After a purchase or
        /// restore (aAfterPurchase) a Google Play subscription that has not reached the account
        /// yet is reported; a change in the subscriptions makes the next start-up sync the maps.
        /// </summary>
        public async Task<string> SubsSyncAsync(bool aAfterPurchase)
        {
            // The flag is set before the try and cleared in finally, so a failed sync never leaves
            // it on. The profile sync shares this flag, so when both run, the first to finish
            // clears it.
            IsSyncRunning = true;
            try
            {
                AzureCloud.NotifySync(0, "Syncing your subscriptions with Melvatra Cloud.");
                // The change check runs before the list is reloaded and announced.
                bool changed = await BackgroundSync.CheckSubsChangeAsync();
                await MySubscriptions.RefreshAsync();
                RaisePropertyChanged(nameof(Subscriptions));
                AzureCloud.NotifySync(100, "Subscriptions synced.");

                // This return comes before the change check. After a purchase with premium but no
                // subscription other than "Standard Maps", ForceSync is not set, even when the
                // check found a change.
                if (aAfterPurchase && HasPremium && !Subscriptions.Any(x => x.Name != "Standard Maps"))
                    return "Your Google Play subscription is not in your Melvatra account yet. Please use Sync Subscriptions in Menu->Settings->My Subscriptions in a few minutes, or contact sales@maps-shop.example.";

                if (changed)
                {
                    // ForceSync is saved at once so that it lasts until the next start-up.
                    StaticSettings.ForceSync = true;
                    await StaticSettings.SaveAsync();
                    return "Your subscriptions have changed. Your maps will be updated when OMN next starts.";
                }

                return "Your subscriptions are up to date.";
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                IsSyncRunning = false;
            }
        }

        private static async Task OpenCartAsync()
        {
            var cartPage = await Cart.CreateAsync();
            // If CreateAsync gives no page, nothing is pushed.
            if (cartPage != null)
            {
                // The cart page is pushed without a navigation bar and without animation.
                NavigationPage.SetHasNavigationBar(cartPage, false);
                await App.SharedApp.MainPage.Navigation.PushAsync(cartPage, false);
            }
        }

        #endregion

        #region Reset

        public string ResetText => "Reset removes your settings and the data kept on this device, then closes OMN. Your routes, tracks, styles and icons in Melvatra Cloud are downloaded again when you next log in.";
        public string ResetIconsText => "Reset Icons reloads the icons from Melvatra Cloud.";
        public string ResetStylesText => "Reset Styles reloads the waypoint and line styles from Melvatra Cloud.";
        public string ResetGazeteerText => "Reset Find Place removes the downloaded find place data; it is downloaded again the next time you use Find.";

        /// <summary>
        /// Deletes Settings.xml and the local database, then shuts down, as the start-up reset
        /// does.
        /// </summary>
        public async Task ResetAsync()
        {
            try
            {
                // If the user declines, nothing is deleted.
                if (!await MessageBoxShared.ShowQuestionAsync("All settings and the data on this device will be removed and OMN will close. Continue?", "Reset"))
                    return;

                // The file is removed first. If deleting the database throws, shutdown is not
                // reached, the exception goes to the caller, and the settings file is already
                // gone.
                var settingsPath = Path.Combine(StaticSettings.GetConfigPath(), StaticSettingsXMLHelper.FileName);
                if (File.Exists(settingsPath))
                    File.Delete(settingsPath);
                StaticDataNew.DontSaveSettings = true;

                await Startup.ServiceProvider.GetService<IDatabaseService>().DeleteDatabaseAsync();
                await Startup.ServiceProvider.GetService<IXFService>().FastShutDown();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Syncs the icons and loads them again.
        /// </summary>
        public async Task ResetIconsAsync()
        {
            try
            {
                var db = Startup.ServiceProvider.GetService<IDatabaseService>();
                await db.SyncIconsAsync(false, StaticSettings.UserId);
                // The default icons are looked up again after the reload, so the cached fields do
                // not keep icons from the earlier load.
                await IconManager.ReLoadAsync();
                await InitDefaultIcons();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Syncs the waypoint and line styles and loads them again.
        /// </summary>
        public async Task ResetStylesAsync()
        {
            try
            {
                var db = Startup.ServiceProvider.GetService<IDatabaseService>();
                await db.SyncStylesAsync(false, StaticSettings.UserId);
                // Both style lists are announced after the reload so pickers read them again.
                await MelvatraStyleManager.ReLoadAsync();
                RaisePropertyChanged(nameof(WpStylesObs));
                RaisePropertyChanged(nameof(LineStylesObs));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task ResetGazetteersAsync()
        {
            try
            {
                // The catalogs are removed before the message is shown. If removal throws, no
                // message appears and the exception goes to the caller.
                Gazetteer.DeleteGazetteercatalogs();
                await MessageBoxShared.ShowAsync("The find place data has been removed. It will be downloaded again the next time you use Find.", "Reset Find Place");
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        #endregion

        #region Estimated time

        public ObservableCollection<EstimatedTime> EstimatedTimeCombo => EstimatedTimeViewModel.Profiles;

        public EstimatedTime SelectedEstimatedTimeProfile => EstimatedTimeViewModel.SelectedEstimatedTimeProfile;

        public async Task SetSelectedEstimatedTimeProfile(EstimatedTime aProfile)
        {
            // A null profile or the one already selected changes nothing and saves nothing.
            if (aProfile == null || aProfile == EstimatedTimeViewModel.SelectedEstimatedTimeProfile)
                return;
            EstimatedTimeViewModel.SelectedEstimatedTimeProfile = aProfile;
            // The selection is kept in the settings by name.
            StaticSettings.SelectedEstimatedTimeProfile = aProfile.Name;
            RaiseEstimatedTimeValues();
            await SaveEstimatedTimeAsync();
        }

        /// <summary>
        /// Walking speed of the selected profile, in km/h or mph.
        /// </summary>
        public double EstimatedTimeSpeed
        {
            // These getters read the selected profile directly, so a profile must be selected
            // whenever the page reads them.
            get => SelectedEstimatedTimeProfile.Speed;
            set => SetEstimatedTimeValue(SelectedEstimatedTimeProfile.Speed, value, v => SelectedEstimatedTimeProfile.Speed = v);
        }

        /// <summary>
        /// Climb covered in an hour by the selected profile, in metres or feet.
        /// </summary>
        public double EstimatedTimeAscent
        {
            get => SelectedEstimatedTimeProfile.Ascent;
            set => SetEstimatedTimeValue(SelectedEstimatedTimeProfile.Ascent, value, v => SelectedEstimatedTimeProfile.Ascent = v);
        }

        public double EstimatedTimeDescent
        {
            get => SelectedEstimatedTimeProfile.Descent;
            set => SetEstimatedTimeValue(SelectedEstimatedTimeProfile.Descent, value, v => SelectedEstimatedTimeProfile.Descent = v);
        }

        public string EstimatedTimeSpeedUnit => StaticSettings.UnitsDistanceImperial ? "mph" : "km/h";

        public string EstimatedTimeAltitudeUnit => StaticSettings.UnitsHeightImperial ? "ft per hour" : "m per hour";

        public ICommand EstimatedTimeSyncPofiles { get; }

        private void SetEstimatedTimeValue(double aCurrent, double aValue, Action<double> aStore, [CallerMemberName] string propertyName = "")
        {
            // Negative values are ignored and zero is accepted. A rejected value is not announced,
            // so the entry keeps showing what was typed.
            if (aCurrent == aValue || aValue < 0)
                return;
            aStore(aValue);
            RaisePropertyChanged(propertyName);
            // The result is discarded. SaveEstimatedTimeAsync logs every failure, so the discarded
            // task never faults.
            _ = SaveEstimatedTimeAsync();
        }

        /// <summary>
        /// Adds a profile, named by the user, with the values of the selected one, and selects it.
        /// </summary>
        public async Task ExecuteEstimatedTimeNewPofile()
        {
            try
            {
                var name = await MessageBoxShared.ShowInputAsync("Please enter a name for the new profile.", "New Profile", "");
                if (string.IsNullOrWhiteSpace(name))
                    return;
                name = name.Trim();
                // Names are trimmed before this check, so " Walk " matches "Walk". The comparison
                // is case-sensitive, so "walk" is still allowed. The selection is saved by name,
                // so two profiles with the same name could not be told apart.
                if (EstimatedTimeCombo.Any(p => p.Name == name))
                {
                    await MessageBoxShared.ShowAsync("A profile called " + name + " already exists.", "New Profile");
                    return;
                }

                var current = SelectedEstimatedTimeProfile;
                // Only the three values are copied. The new profile has no Id, so deleting it
                // later removes no database records.
                var profile = new EstimatedTime { Name = name, Speed = current.Speed, Ascent = current.Ascent, Descent = current.Descent };
                EstimatedTimeCombo.Add(profile);
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile = profile;
                StaticSettings.SelectedEstimatedTimeProfile = name;
                RaiseEstimatedTimeValues();
                await SaveEstimatedTimeAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Deletes the selected profile after asking; the last profile is kept.
        /// </summary>
        public async Task ExecuteEstimatedTimeDeleteProfile()
        {
            try
            {
                var profile = SelectedEstimatedTimeProfile;
                // With fewer than two profiles, or a selection not in the list, nothing is
                // deleted. This keeps EstimatedTimeCombo[0] valid after the removal.
                if (EstimatedTimeCombo.Count < 2 || !EstimatedTimeCombo.Contains(profile))
                    return;
                if (!await MessageBoxShared.ShowQuestionAsync("Delete the profile " + profile.Name + "?", "Delete Profile"))
                    return;

                if (!string.IsNullOrEmpty(profile.Id))
                {
                    var db = Startup.ServiceProvider.GetService<IDatabaseService>();
                    // The records are copied to a list first, so deleting them does not change the
                    // sequence being walked.
                    foreach (var record in (await db.GetEstimatedTimeDbCollectionAsync(profile.Id)).ToList())
                        await db.DeleteEstimatedTimesAsync(record);
                }

                EstimatedTimeCombo.Remove(profile);
                // After a deletion the first remaining profile becomes selected.
                EstimatedTimeViewModel.SelectedEstimatedTimeProfile = EstimatedTimeCombo[0];
                StaticSettings.SelectedEstimatedTimeProfile = EstimatedTimeCombo[0].Name;
                RaiseEstimatedTimeValues();
                await SaveEstimatedTimeAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Exchanges the profiles with the cloud and reads them again.
        /// </summary>
        private async Task ExecuteEstimatedTimeSyncProfiles()
        {
            IsSyncRunning = true;
            try
            {
                // Local settings are saved before the cloud exchange. All values are announced
                // again after the reload.
                await SaveEstimatedTimeAsync();
                await Startup.ServiceProvider.GetService<IDatabaseService>().SyncEstimatedTimeAsync(StaticSettings.UserId);
                await EstimatedTimeViewModel.LoadAsync();
                RaisePropertyChanged(nameof(EstimatedTimeCombo));
                RaiseEstimatedTimeValues();
            }
            catch (Exception ex)
            {
                // A failed sync is only logged. The command gives its caller no error.
                ex.LogException();
            }
            finally
            {
                IsSyncRunning = false;
            }
        }

        /// <summary>
        /// Failures are logged and never thrown, so callers can await or discard this without
        /// handling errors.
        /// </summary>
        private async Task SaveEstimatedTimeAsync()
        {
            try
            {
                await StaticSettings.SaveAsync();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

        private void RaiseEstimatedTimeValues()
        {
            // The selected profile and all three of its values are announced together, because
            // selecting, adding, deleting or reloading a profile changes them all at once.
            RaisePropertyChanged(nameof(SelectedEstimatedTimeProfile));
            RaisePropertyChanged(nameof(EstimatedTimeSpeed));
            RaisePropertyChanged(nameof(EstimatedTimeAscent));
            RaisePropertyChanged(nameof(EstimatedTimeDescent));
        }

        #endregion
    }
}
