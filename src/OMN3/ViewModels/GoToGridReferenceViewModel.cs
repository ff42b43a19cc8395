/*
 * Collects a position typed in one of several coordinate forms, checks it after each edit, and on
 * command either recentres the map or adds a waypoint there. The forms are a GB grid reference
 * with letters or as numeric easting and northing, latitude and longitude in the OSGB or WGS84
 * datum, UTM, and the Irish grid. Field setters call GetData, which runs VerifyDataEntered and
 * sets IsGoEnabled and IsAddWaypointEnabled from the result. The Go and waypoint commands call
 * GetGP, which reads the fields for the current inputCoordinateType and converts the result to
 * GPCurrentMapType before it reaches StaticDataNew.Map. inputCoordinateType is written by the
 * SetInputType methods and by the tab, prefix and datum setters, so whichever of these runs last
 * decides how the fields are read.
 */
using OMN2.Grids.GPs;
using OMN3.Commands;
using OMN3.Utils;
using OMN3Core.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace OMN3.ViewModels
{
    public class GoToGridReferenceViewModel : BaseViewModel, ICloseable
    {
        /// <summary>
        /// Raised only by Cancel, with a null sender and a new EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> RequestClose;
        GP gpCurrentDisplayType = new GP(new GPGrid_NatGridUK());
        /// <summary>
        /// Six precision labels, coarsest first; SetGP selects "1 Metre", the last of them,
        /// whenever it fills the numeric GB fields.
        /// </summary>
        public List<string> MeterKilometerList { get; } = new List<string> { "100 Kilometres", "10 Kilometres", "1 Kilometre", "100 Metres", "10 Metres", "1 Metre" };

        /// <summary>
        /// Read only by PositionError: while true, a failed check leaves the Go and waypoint
        /// buttons as they are instead of disabling them.
        /// </summary>
        bool editingWaypoint;
        /// <summary>
        /// The form the entered text is read in; GetGP and VerifyDataEntered both switch on its
        /// GridType. It starts null and is first set from the constructor through
        /// SetCoordinateType. If it were still null when GetGP runs, GetGP would return null
        /// through its catch.
        /// </summary>
        GP inputCoordinateType;
        /// <summary>
        /// Go starts enabled and waypoint adding starts disabled; Init and each validation then set
        /// both.
        /// </summary>
        bool _IsGoEnabled = true;
        bool _IsAddWaypointEnabled;
        /// <summary>
        /// Each pair mirrors one choice as opposite flags. The prefix checkbox setter keeps
        /// GridUKNat1Boolean equal to the checkbox and GridUKNat2Boolean its inverse, and the
        /// OrdnanceIrish setter does the same for the GridNatUk pair, so these starting values
        /// match those two defaults.
        /// </summary>
        bool _GridUKNat1Boolean = true;
        bool _GridUKNat2Boolean;
        bool _GridNatUk1Boolean = true;
        bool _GridNatUk2Boolean;
        /// <summary>
        /// Starting sample texts, replaced whenever the matching precision selection or Irish form
        /// changes.
        /// </summary>
        string _SampleIrish = "e.g. 41082367";
        string _SampleUtm = "e.g. Zone 31 6922 47964";
        bool _OSWatchCoordEnteredBoolean;
        string _OSWatchCoordEnteredContent;
        int _TabPositionEditSelectedIndex;
        string _OSPositionAdvanced;
        string _EastingOSPosition;
        string _NorthingOSPosition;
        string _OSPrecisionSelectedValue;
        string _OSPrecisionExample = "e.g. 41082367";
        bool _OSUsePrefixLettersBoxCheckBox = true;
        /// <summary>
        /// Starts as WGS84, so a later assignment of "WGS84" is not a change and does not reach the
        /// setter's switch; SetInputTypeWGS84 also sets inputCoordinateType directly, which covers
        /// that case.
        /// </summary>
        string _MapDatumSelectedValue = "WGS84";
        /// <summary>
        /// Holds the latitude and longitude text; currentCoordinate, useSeconds, useFraction and
        /// IsWest all read it.
        /// </summary>
        string _vf1;
        string _UtmX;
        string _UtmY;
        string _Zone;
        bool _IsSouth;
        string _UtmPrecisionSelectedItem;
        string _AdvancedIrish;
        string _EastingIrish;
        string _NorthingIrish;
        string _PrecisionIrelandSelectedItem;
        bool _OrdnanceIrish = true;
        /// <summary>
        /// Current map type
        /// </summary>
        public GP GPCurrentMapType { get; set; } = new GP(new GPGrid_NatGridUK());
        /// <summary>
        /// GP Element for storing the current display type
        /// </summary>
        public IGPElement IgpElement { get; set; } = new IGPElement()
        { ObjType = 102, x = 0, y = 0, Height = 0, SquareName = "", StringCoordinate = "" };
        /// <summary>
        /// Set coordinate gp to centre of screen.
        /// Does nothing while no map is available.
        /// </summary>
        public async Task SetCentreOfScreen(GPGrid_WGS84 value)
        {
            if (StaticDataNew.Map != null)
                await StaticDataNew.Map.SetCentre(value, SetGPSCentreOff: true);
        }
        /// <summary>
        /// Return coordinate gp of centre of screen.
        /// Null while no map is available.
        /// </summary>
        public async Task<GPGrid_WGS84> GetCentreOfScreen()
        {
            if (StaticDataNew.Map != null)
            {
                var gp = await StaticDataNew.Map.GetCentreAsync();
                return gp;
            }
            return null;
        }
        /// <summary>
        /// Precision of the map coordinates.
        /// Defaults to 8 and should be overridden with user settings.
        /// </summary>
        public int GPPrecisionValue { get; set; } = 8;
        /// <summary>
        /// Defaults to true and should be overridden with user settings.
        /// </summary>
        public bool GPSpacesBetweenOSNorthEastValue { get; set; } = true;
        /// <summary>
        /// OS vs UKNat Grid identifier
        /// </summary>
        public bool GridUKNat1Boolean
        {
            get => _GridUKNat1Boolean;
            set => SetProperty(ref _GridUKNat1Boolean, value);
        }
        /// <summary>
        /// OS vs UKNat Grid identifier
        /// </summary>
        public bool GridUKNat2Boolean
        {
            get => _GridUKNat2Boolean;
            set => SetProperty(ref _GridUKNat2Boolean, value);
        }
        /// <summary>
        /// OS vs UKNat Grid identifier
        /// </summary>
        public bool GridNatUk1Boolean
        {
            get => _GridNatUk1Boolean;
            set => SetProperty(ref _GridNatUk1Boolean, value);
        }
        /// <summary>
        /// OS vs UKNat Grid identifier
        /// </summary>
        public bool GridNatUk2Boolean
        {
            get => _GridNatUk2Boolean;
            set => SetProperty(ref _GridNatUk2Boolean, value);
        }
        /// <summary>
        /// These three example strings are set only by ShowIrishCoordinateSample,
        /// ShowUtmCoordinateSample and ShowCoordinateTypeExample, which rebuild them when a
        /// precision, the prefix choice or the Irish form changes.
        /// </summary>
        public string SampleIrish
        {
            get => _SampleIrish;
            set => SetProperty(ref _SampleIrish, value);
        }
        public string SampleUtm
        {
            get => _SampleUtm;
            set => SetProperty(ref _SampleUtm, value);
        }
        public string OSPrecisionExample
        {
            get => _OSPrecisionExample;
            set => SetProperty(ref _OSPrecisionExample, value);
        }
        /// <summary>
        /// SetCoordinateType runs before the commands are created. The setters it triggers call
        /// GetData whenever they change a value, so validation can already run during construction
        /// and set the first button state.
        /// </summary>
        public GoToGridReferenceViewModel()
        {
            SetCoordinateType();
            CancelCommand = new RelayCommand(Cancel);
            ClearCommand = new RelayCommand(Clear);
            AddWayPointCommand = new RelayCommand(async () => await AddWayPoint());
            GoCommand = new RelayCommand(async () => await Go());
        }
        /// <summary>
        /// Awaits the map centre, which the constructor cannot do. With no centre, both buttons are
        /// disabled; with one, the flags are left as construction set them.
        /// </summary>
        public async Task Init()
        {
            var mapCenter = await GetCentreOfScreen();
            if(mapCenter == null)
            {
                IsGoEnabled = false;
                IsAddWaypointEnabled = false; 
            }
        }
        public bool IsGoEnabled
        {
            get => _IsGoEnabled;
            set => SetProperty(ref _IsGoEnabled, value);
        }
        public bool IsAddWaypointEnabled
        {
            get => _IsAddWaypointEnabled;
            set => SetProperty(ref _IsAddWaypointEnabled, value);
        }
        public string OSWatchCoordEnteredContent
        {
            get => _OSWatchCoordEnteredContent;
            set => SetProperty(ref _OSWatchCoordEnteredContent, value);
        }
        public int TabPositionEditSelectedIndex
        {
            get => _TabPositionEditSelectedIndex;
            set
            {
                // The SetInputType methods called below assign this same index again, which
                // SetProperty sees as no change, so the nested call returns at once rather than
                // recursing.
                if (!SetProperty(ref _TabPositionEditSelectedIndex, value))
                    return;
                // The tab alone does not fix the form. Tab 0 follows the prefix checkbox, tab 1
                // follows whether vf1 holds seconds, tab 2 is UTM and tab 3 is the Irish grid.
                switch (value)
                {
                    case 0: //GB OS
                        if (OSUsePrefixLettersBoxCheckBox)
                        {
                            inputCoordinateType = GPTypeOSGB;
                            SetInputTypeOSGB();
                        }
                        else
                        {
                            inputCoordinateType = GPTypeNatGridUK;
                            SetInputTypeNatGridUK();
                        }
                        break;
                    case 1: //Lat Long
                        // Whether the OSGB or WGS84 lat/long form is chosen depends on what is
                        // already typed in vf1 when the tab is switched, not on
                        // MapDatumSelectedValue.
                        if (useSeconds)
                        {
                            inputCoordinateType = GPTypeOSGBLatLon;
                            SetInputTypeOSGBLatLon();
                        }
                        else
                        {
                            inputCoordinateType = GPTypeWGS84;
                            SetInputTypeWGS84();
                        }
                        break;
                    case 2: //UTM
                        inputCoordinateType = GPTypeUtm;
                        SetInputTypeUtm();
                        break;
                    // Only this case leaves inputCoordinateType to the called method, which sets
                    // it to GPTypeOSINatGrid.
                    case 3: //Irish
                        SetInputTypeIrishGrid();
                        break;
                }
            }
        }
        public string OSPositionAdvanced
        {
            get => _OSPositionAdvanced;
            set
            {
                // Each input setter revalidates only on an actual change. GetData is started
                // without being awaited, so the setter returns before the check completes.
                if (SetProperty(ref _OSPositionAdvanced, value))
                    GetData();
            }
        }
        public string EastingOSPosition
        {
            get => _EastingOSPosition;
            set
            {
                if (SetProperty(ref _EastingOSPosition, value))
                    GetData();
            }
        }
        public string NorthingOSPosition
        {
            get => _NorthingOSPosition;
            set
            {
                if (SetProperty(ref _NorthingOSPosition, value))
                    GetData();
            }
        }
        public string OSPrecisionSelectedValue
        {
            get => _OSPrecisionSelectedValue;
            set
            {
                // GetData runs before the example is rebuilt, and both read the newly stored
                // precision.
                if (!SetProperty(ref _OSPrecisionSelectedValue, value))
                    return;
                GetData();
                ShowCoordinateTypeExample();
            }
        }
        public bool OSUsePrefixLettersBoxCheckBox
        {
            get => _OSUsePrefixLettersBoxCheckBox;
            set
            {
                // Switches between the lettered and the all-numeric GB form without changing tab.
                // The example is rebuilt because its format depends on the prefix, and GetData
                // rechecks because the other set of GB fields is now read.
                if (!SetProperty(ref _OSUsePrefixLettersBoxCheckBox, value))
                    return;
                if (value)
                {
                    inputCoordinateType = GPTypeOSGB;
                    GridUKNat1Boolean = true;
                    GridUKNat2Boolean = false;
                }
                else
                {
                    inputCoordinateType = GPTypeNatGridUK;
                    GridUKNat1Boolean = false;
                    GridUKNat2Boolean = true;
                }
                ShowCoordinateTypeExample();
                GetData();
            }
        }
        public string MapDatumSelectedValue
        {
            get => _MapDatumSelectedValue;
            set
            {
                if (!SetProperty(ref _MapDatumSelectedValue, value))
                    return;
                // Only "OSGB" and "WGS84" change inputCoordinateType. Any other value, such as the
                // "UTM" set by SetInputTypeUtm, leaves the type as it is and still triggers
                // GetData.
                switch (value)
                {
                    case "OSGB":
                        inputCoordinateType = GPTypeOSGBLatLon;
                        break;
                    case "WGS84":
                        inputCoordinateType = GPTypeWGS84;
                        break;
                }
                GetData();
            }
        }
        public List<string> MapDatumValuesList { get; } = new List<string> { "OSGB", "WGS84" };
        /// <summary>
        /// One instance per coordinate form. Once set, inputCoordinateType points at one of these,
        /// and GetGP, SetGP and VerifyDataEntered pass them to ConvertTo.
        /// </summary>
        public GP GPTypeNatGridUK { get; } = new GP(new GPGrid_NatGridUK());
        public GP GPTypeOSGB { get; } = new GP(new GPGrid_OSGB());
        public GP GPTypeOSGBLatLon { get; } = new GP(new GPGrid_OSGBLatLon());
        public GP GPTypeWGS84 { get; } = new GP(new GPGrid_WGS84());
        public GP GPTypeOSILatLon { get; } = new GP(new GPGrid_OSILatLon());
        public GP GPTypeOSINatGrid { get; } = new GP(new GPGrid_OSINatGrid());
        public GP GPTypeOSI { get; } = new GP(new GPGrid_OSI());
        public GP GPTypeUtm { get; } = new GP(new GPGrid_UTM());
        public GP GPTypeLambert93 { get; } = new GP(new GPGrid_Lambert93());
        public string vf1
        {
            get => _vf1;
            set
            {
                if (SetProperty(ref _vf1, value))
                    GetData();
            }
        }
        public string UtmX
        {
            get => _UtmX;
            set
            {
                if (SetProperty(ref _UtmX, value))
                    GetData();
            }
        }
        public string UtmY
        {
            get => _UtmY;
            set
            {
                if (SetProperty(ref _UtmY, value))
                    GetData();
            }
        }
        public string Zone
        {
            get => _Zone;
            set
            {
                if (SetProperty(ref _Zone, value))
                    GetData();
            }
        }
        /// <summary>
        /// Unlike the UTM text fields, changing the hemisphere does not call GetData; GetGP reads
        /// it directly as IsNorth = !IsSouth.
        /// </summary>
        public bool IsSouth
        {
            get => _IsSouth;
            set => SetProperty(ref _IsSouth, value);
        }
        public string UtmPrecisionSelectedItem
        {
            get => _UtmPrecisionSelectedItem;
            set
            {
                // A new UTM precision only rebuilds the sample and does not revalidate; GetGP
                // reads the selection when a command runs.
                if (SetProperty(ref _UtmPrecisionSelectedItem, value))
                    ShowUtmCoordinateSample();
            }
        }
        public string AdvancedIrish
        {
            get => _AdvancedIrish;
            set
            {
                if (SetProperty(ref _AdvancedIrish, value))
                    GetData();
            }
        }
        public string EastingIrish
        {
            get => _EastingIrish;
            set
            {
                if (SetProperty(ref _EastingIrish, value))
                    GetData();
            }
        }
        public string NorthingIrish
        {
            get => _NorthingIrish;
            set
            {
                if (SetProperty(ref _NorthingIrish, value))
                    GetData();
            }
        }
        public string PrecisionIrelandSelectedItem
        {
            get => _PrecisionIrelandSelectedItem;
            set
            {
                // As with UTM, a new Irish precision only rebuilds the sample; MakeIrishGP reads
                // it when a command runs.
                if (SetProperty(ref _PrecisionIrelandSelectedItem, value))
                    ShowIrishCoordinateSample();
            }
        }
        public bool OrdnanceIrish
        {
            get => _OrdnanceIrish;
            set
            {
                // Chooses between the lettered Irish reference in AdvancedIrish and the numeric
                // EastingIrish and NorthingIrish. The GridNatUk pair is kept as this value and its
                // inverse, the sample is rebuilt, and no revalidation runs here.
                if (SetProperty(ref _OrdnanceIrish, value))
                {
                    if (value)
                    {
                        GridNatUk1Boolean = true;
                        GridNatUk2Boolean = false;
                    }
                    else
                    {
                        GridNatUk1Boolean = false;
                        GridNatUk2Boolean = true;
                    }
                    ShowIrishCoordinateSample();
                }
            }
        }
        public ICommand CancelCommand { get; set; }
        void Cancel()
        {
            RequestClose(null, new EventArgs());
        }
        public ICommand ClearCommand { get; set; }
        /// <summary>
        /// Each assignment that changes a field starts its own GetData, so several checks run on
        /// the emptied input. Unlike ClearUserCoordinates, this also empties the UTM and Irish
        /// fields.
        /// </summary>
        void Clear()
        {
            OSPositionAdvanced = "";
            EastingOSPosition = "";
            NorthingOSPosition = "";
            vf1 = "";
            UtmX = "";
            UtmY = "";
            Zone = "";
            AdvancedIrish = "";
            EastingIrish = "";
            NorthingIrish = "";
        }
        public ICommand AddWayPointCommand { get; set; }
        async Task AddWayPoint()
        {
            // GetGP returns null when the input cannot be parsed, and the map may be missing, so
            // both are checked before use.
            var gpCurrentMapType = await GetGP();
            if (gpCurrentMapType == null || StaticDataNew.Map == null)
                return;
            // GetGP's result is already in the map type; it is converted to the WGS84 datum, and
            // the WGS84 grid is then built with yValue first and xValue second, the same order Go
            // uses.
            gpCurrentMapType.ConvertTo(GPDatum.WGS84);
            var wgs84 = new GPGrid_WGS84(gpCurrentMapType.yValue, gpCurrentMapType.xValue);
            await StaticDataNew.Map.AddWaypointAsync(wgs84);
            // The waypoint button stays off after adding until a later validation turns it back
            // on, so repeated taps do not add the same entry again.
            IsAddWaypointEnabled = false;
        }
        public ICommand GoCommand { get; set; }
        async Task Go()
        {
            GP toReachGP = await GetGP();

            // Besides a parsed position and a map, Go needs a current map centre. GetCentreAsync
            // is called directly here because the Map test before it already does the null check
            // GetCentreOfScreen would do.
            if (toReachGP != null && StaticDataNew.Map != null && await StaticDataNew.Map.GetCentreAsync() != null)
            {
                toReachGP.ConvertTo(GPDatum.WGS84);
                await StaticDataNew.Map.SetCentre(new GPGrid_WGS84(toReachGP.yValue, toReachGP.xValue), SetGPSCentreOff: true); //go to position
            }
        }
        /// <summary>
        /// Returns null when any step throws, such as a parse failure, an empty zone or a null
        /// input type. Go and AddWayPoint check for that null, but the OS Grid branch of
        /// VerifyDataEntered uses the result directly. The result is always converted to
        /// GPCurrentMapType, so callers get map coordinates, not the input grid.
        /// </summary>
        public async Task<GP> GetGP()
        {
            try
            {
                var inputGP = new GP();
                // vf1 is parsed on every call, even for grid forms that never use it. An exception
                // there, as from any later step, makes the method return null.
                var currentCoordinate = this.currentCoordinate;
                var coordinate = CoordinateParser.GetCoordinate(currentCoordinate);
                var gpType = inputCoordinateType.GridType;
                switch (gpType)
                {
                    case "OS Grid":
                        var OSGBCoordinate = OSPositionAdvanced;
                        // The lettered reference is resolved against the screen centre converted
                        // to NatGridUK, whose x and y go to TransformOS as its last two arguments.
                        // With no map centre, inputGP stays a default new GP(), and that is what
                        // gets converted and returned.
                        var gpCentre = await GetCentreOfScreen();
                        if (gpCentre != null)
                        {
                            var gp = new GP(await GetCentreOfScreen());
                            if (gp != null)
                            {
                                gp.ConvertTo(GPTypeNatGridUK);            //converts WGS84 to Nat then get the value for transform 
                                var xV = gp.xValue;                       //we need this in case of WGS84 to OSGB transform is needed. 
                                var yV = gp.yValue;
                                double easting; double northing;
                                TransformOS.OSGBToNatGridUK(out easting, out northing, OSGBCoordinate, xV, yV);
                                inputGP = new GP(new GPGrid_NatGridUK(easting, northing));
                                // Converted to GPTypeOSGB here and then again to GPCurrentMapType
                                // after the switch.
                                inputGP.ConvertTo(GPTypeOSGB);
                            }
                        }
                        break;
                    case "NatGridUK":
                        {
                            // An empty field counts as 0, so one filled field still yields a
                            // position here. Values are scaled by the multiplier for the selected
                            // precision: with a multiplier of 100, an easting of 4108 becomes
                            // 410800. double.Parse uses the current culture.
                            long multiplier = GridReferenceHelper.GetPrecisionMultiplier(OSPrecisionSelectedValue);
                            string eastingString = EastingOSPosition;
                            string northingString = NorthingOSPosition;
                            if (eastingString == "")
                                eastingString = "0";
                            if (northingString == "")
                                northingString = "0";
                            double easting = double.Parse(eastingString);
                            double northing = double.Parse(northingString);
                            //operation to be made in order to convert to 1 meter precision
                            easting = easting * multiplier;
                            northing = northing * multiplier;
                            inputGP = new GP(new GPGrid_NatGridUK(easting, northing));
                        }
                        break;
                    case "OS Lat/Long":
                        // When vf1 matches neither the seconds nor the fraction form, inputGP
                        // stays a default new GP() and is still converted and returned; the same
                        // holds in the Lat/Long case below.
                        if (useSeconds)
                        {
                            var degLat = coordinate.LatitudDegrees;
                            var minLat = coordinate.LatitudMinutes;
                            var secLat = coordinate.LatitudSeconds;
                            var degLon = coordinate.LongitudDegrees;
                            var minLon = coordinate.LongitudMinutes;
                            var secLon = coordinate.LongitudSeconds;
                            // In this seconds form, west is marked by negating the degrees only.
                            if (IsWest())
                            {
                                degLon = -degLon;
                            }
                            inputGP = new GP(new GPGrid_OSGBLatLon(degLat, minLat, secLat, degLon, minLon, secLon));
                        }
                        else if (useFraction)
                        {
                            // Degrees, minutes and seconds are folded into decimal degrees. For
                            // example, 52° 30' 36" gives 52 + 30/60 + 36/3600 = 52.51.
                            var latDeg = coordinate.LatitudDegrees + (coordinate.LatitudMinutes / 60d) + (coordinate.LatitudSeconds / 3600d);
                            var lonDeg = coordinate.LongitudDegrees + (coordinate.LongitudMinutes / 60d) + (coordinate.LongitudSeconds / 3600d);
                            if (IsWest())
                            {
                                lonDeg = -lonDeg;
                            }
                            inputGP = new GP(new GPGrid_OSGBLatLon(latDeg, lonDeg));
                        }
                        break;
                    case "Lat/Long":
                        if (useSeconds)
                        {
                            var degLat = coordinate.LatitudDegrees;
                            var minLat = coordinate.LatitudMinutes;
                            var secLat = coordinate.LatitudSeconds;
                            var degLon = coordinate.LongitudDegrees;
                            var minLon = coordinate.LongitudMinutes;
                            var secLon = coordinate.LongitudSeconds;
                            // In this seconds form, west negates all three parts before they are
                            // passed on.
                            if (IsWest())     // West
                            {
                                degLon = -degLon;
                                minLon = -minLon;
                                secLon = -secLon;
                            }
                            inputGP = new GP(new GPGrid_WGS84(degLat, minLat, secLat, degLon, minLon, secLon));
                        }
                        else if (useFraction)
                        {
                            // This fractional form adds minutes only. For example, 51 degrees and
                            // 15 minutes give 51 + 15/60 = 51.25.
                            var latDeg = coordinate.LatitudDegrees + (coordinate.LatitudMinutes / 60d);
                            var lonDeg = coordinate.LongitudDegrees + (coordinate.LongitudMinutes / 60d);
                            if (IsWest())
                            {
                                lonDeg = -lonDeg;
                            }
                            inputGP = new GP(new GPGrid_WGS84(latDeg, lonDeg));
                        }
                        break;
                    case "UTM":
                        // A null or non-numeric UtmX, UtmY or Zone makes Parse throw, which ends
                        // in the catch and a null result. With a multiplier of 10, an entered
                        // 69224 becomes 692240.
                        var xString = UtmX;
                        var yString = UtmY;
                        var precision = GridReferenceHelper.GetPrecisionMultiplier(UtmPrecisionSelectedItem);

                        //set values for object
                        var xValue = double.Parse(xString);
                        var yValue = double.Parse(yString);
                        //operation to be made in order to convert to 1 meter precision
                        xValue = xValue * precision;
                        yValue = yValue * precision;
                        var zoneValue = int.Parse(Zone);
                        inputGP = new GP(new GPGrid_UTM()
                        {
                            xValue = xValue,
                            yValue = yValue,
                            Zone = zoneValue,
                            IsNorth = !IsSouth
                        });
                        break;
                    case "OSI National Grid":
                        {
                            inputGP = MakeIrishGP();
                        }
                        break;
                }
                inputGP.ConvertTo(GPCurrentMapType);
                return inputGP;
            }
            catch
            {
                return null;
            }
        }
        public void SetGP(GP value)
        {
            int deg;
            int min;
            int sec;
            string strEasting;
            string strNorthing;
            Coordinate coordinate;
            // The form is chosen from GPCurrentDisplayType, not inputCoordinateType. Each branch
            // first calls its SetInputType method and then assigns fields whose setters run
            // GetData.
            string gpType = GPCurrentDisplayType.GridType;
            switch (gpType)
            {
                case "OS Grid":
                    SetInputTypeOSGB();
                    var gpOSGrid = (GP)value.Clone();
                    gpOSGrid.ConvertTo(GPTypeOSGB);
                    var formattedPositionOSGB = gpOSGrid.ToString();
                    OSPositionAdvanced = formattedPositionOSGB;
                    break;
                case "NatGridUK":
                    SetInputTypeNatGridUK();
                    // Setting "1 Metre" first matches the precision to the unscaled xValue and
                    // yValue written next, since GetGP multiplies these fields by the selection's
                    // multiplier. ToString uses the current culture, as double.Parse does when
                    // they are read back.
                    OSPrecisionSelectedValue = "1 Metre";
                    var gpNatGrid = (GP)value.Clone();
                    gpNatGrid.ConvertTo(GPTypeNatGridUK);
                    strEasting = gpNatGrid.xValue.ToString();
                    strNorthing = gpNatGrid.yValue.ToString();
                    EastingOSPosition = strEasting;
                    NorthingOSPosition = strNorthing;
                    break;
                case "OS Lat/Long":
                    SetInputTypeOSGBLatLon();
                    var gpOSGBLatLon = (GP)value.Clone();
                    gpOSGBLatLon.ConvertTo(GPTypeOSGBLatLon);
                    TransformOS.GetDegMinSec(gpOSGBLatLon.yValue, out deg, out min, out sec);
                    coordinate = new Coordinate
                    {
                        LatitudDegrees = deg,
                        LatitudMinutes = min,
                        LatitudSeconds = sec,
                    };
                    TransformOS.GetDegMinSec(gpOSGBLatLon.xValue, out deg, out min, out sec);
                    // Latitude parts are stored as returned. For a negative longitude, LonLocation
                    // becomes West and the parts are negated, and GetGP's IsWest check restores
                    // the sign when vf1 is read back.
                    if (gpOSGBLatLon.xValue >= 0)
                    {
                        coordinate.LonLocation = LongitudLocation.East;
                        coordinate.LongitudDegrees = deg;
                        coordinate.LongitudMinutes = min;
                        coordinate.LongitudSeconds = sec;
                    }
                    else
                    {
                        coordinate.LonLocation = LongitudLocation.West;
                        coordinate.LongitudDegrees = -deg;
                        coordinate.LongitudMinutes = -min;
                        coordinate.LongitudSeconds = -sec;
                    }
                    vf1 = CoordinateParser.GetCoordinateString(coordinate);
                    break;
                case "Lat/Long":
                    SetInputTypeWGS84();
                    var convertedGPWGS84LL = (GP)value.Clone();
                    convertedGPWGS84LL.ConvertTo(GPTypeWGS84);
                    TransformOS.GetDegMinSec(convertedGPWGS84LL.yValue, out deg, out min, out sec);
                    var coordinateGP = new Coordinate
                    {
                        LatitudDegrees = deg,
                        LatitudMinutes = min,
                        LatitudSeconds = sec,
                    };
                    TransformOS.GetDegMinSec(convertedGPWGS84LL.xValue, out deg, out min, out sec);
                    if (convertedGPWGS84LL.xValue >= 0)
                    {
                        coordinateGP.LonLocation = LongitudLocation.East;
                        coordinateGP.LongitudDegrees = deg;
                        coordinateGP.LongitudMinutes = min;
                        coordinateGP.LongitudSeconds = sec;
                    }
                    else
                    {
                        coordinateGP.LonLocation = LongitudLocation.West;
                        coordinateGP.LongitudDegrees = -deg;
                        coordinateGP.LongitudMinutes = -min;
                        coordinateGP.LongitudSeconds = -sec;
                    }
                    vf1 = CoordinateParser.GetCoordinateString(coordinateGP);
                    break;
                case "UTM":
                    {
                        SetInputTypeUtm();
                        var gpUTM = (GP)value.Clone();
                        gpUTM.ConvertTo(GPTypeUtm);
                    }
                    break;
                case "OSI National Grid":
                    SetInputTypeIrishGrid();
                    break;
                // Any display type not listed fills the numeric GB fields, the same way as the
                // NatGridUK case.
                default:
                    SetInputTypeNatGridUK();
                    OSPrecisionSelectedValue = "1 Metre";
                    var gpNG = (GP)value.Clone();
                    gpNG.ConvertTo(GPTypeNatGridUK);
                    strEasting = gpNG.xValue.ToString();
                    strNorthing = gpNG.yValue.ToString();
                    EastingOSPosition = strEasting;
                    NorthingOSPosition = strNorthing;
                    break;
            }
        }
        #region gp values and conversions
        /// <summary>
        /// IsGoEnabled first follows whether a map centre exists. VerifyDataEntered is then started
        /// without being awaited; once it reaches its end, it overwrites both flags with the input
        /// check result.
        /// </summary>
        public async Task UpdateGoButtonState()
        {
            var mapCenter = await GetCentreOfScreen();
            if (mapCenter != null)
                IsGoEnabled = true;
            else
                IsGoEnabled = false;

            VerifyDataEntered();
        }
        /// <summary>
        /// Reparses vf1 on each call; GetGP calls it only inside the seconds or fraction branches,
        /// after one of them has matched.
        /// </summary>
        bool IsWest()
        {
            var coordinate = CoordinateParser.GetCoordinate(currentCoordinate);
            return coordinate.LonLocation == LongitudLocation.West;
        }
        #endregion
        /// <summary>
        /// Clears only the GB grid fields and vf1, leaving the UTM and Irish fields as they are;
        /// each changed setter runs GetData.
        /// </summary>
        public void ClearUserCoordinates()
        {
            EastingOSPosition = string.Empty;
            NorthingOSPosition = string.Empty;
            OSPositionAdvanced = string.Empty;
            vf1 = "";
        }
        /// <summary>
        /// On failure, PositionError disables the buttons. Success needs no step here, because
        /// VerifyDataEntered has already set both flags to true.
        /// </summary>
        private async Task GetData()  //refresh data
        {
            bool rs = await VerifyDataEntered();
            if (!rs)
            {
                PositionError();
            }
        }
        private void SetCoordinateType()
        {
            // Uses the stored display type, read from IgpElement's initializer during
            // construction, and falls back to the lettered GB grid.
            switch (GPCurrentDisplayType.GridType)
            {
                case "OS Grid":
                    SetInputTypeOSGB();
                    break;
                case "NatGridUK":
                    SetInputTypeNatGridUK();
                    break;
                case "OS Lat/Long":
                    SetInputTypeOSGBLatLon();
                    break;
                case "Lat/Long":
                    SetInputTypeWGS84();
                    break;
                case "UTM":
                    SetInputTypeUtm();
                    break;
                case "OSI National Grid":
                    SetInputTypeIrishGrid();
                    break;
                default:
                    SetInputTypeOSGB();
                    break;
            }
            // Runs inside the constructor, so GPPrecisionValue still holds its initializer 8 here.
            // Each precision setter that sees a change rebuilds its example or sample.
            OSPrecisionSelectedValue = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);
            UtmPrecisionSelectedItem = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);
            PrecisionIrelandSelectedItem = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);
            // OrdnanceIrish already starts true, so SetProperty sees no change here. The Irish
            // sample is rebuilt only through the precision assignment above.
            OrdnanceIrish = true;
        }
        void SetInputTypeOSGB()
        {
            // The tab setter may pick a type from the checkbox's old value. The checkbox
            // assignment that follows sets inputCoordinateType again when it changes, so the GB
            // form ends as requested; the NatGridUK variant below works the same way.
            inputCoordinateType = GPTypeOSGB;
            TabPositionEditSelectedIndex = 0;
            OSUsePrefixLettersBoxCheckBox = true;
        }
        void SetInputTypeNatGridUK()
        {
            inputCoordinateType = GPTypeNatGridUK;
            TabPositionEditSelectedIndex = 0;
            OSUsePrefixLettersBoxCheckBox = false;
        }
        void SetInputTypeOSGBLatLon()
        {
            // The datum assignment comes last. When it changes, its setter sets
            // inputCoordinateType, overriding any choice the tab setter made from vf1; the WGS84
            // variant below works the same way.
            inputCoordinateType = GPTypeOSGBLatLon;
            TabPositionEditSelectedIndex = 1;
            MapDatumSelectedValue = "OSGB";
        }
        void SetInputTypeWGS84()
        {
            inputCoordinateType = GPTypeWGS84;
            TabPositionEditSelectedIndex = 1;
            MapDatumSelectedValue = "WGS84";
        }
        void SetInputTypeUtm()
        {
            // Tab 2's setter also assigns GPTypeUtm. The "UTM" datum value matches no case in the
            // datum setter, so it only triggers GetData.
            inputCoordinateType = GPTypeUtm;

            TabPositionEditSelectedIndex = 2;
            MapDatumSelectedValue = "UTM";
        }
        void SetInputTypeIrishGrid()
        {
            // No datum or checkbox is touched here; the OrdnanceIrish choice stays as it was.
            inputCoordinateType = GPTypeOSINatGrid;
            TabPositionEditSelectedIndex = 3;
        }
        private void ShowCoordinateTypeExample()
        {
            int precision;
            // GetPrecisionValue maps the selection to a case value, and an unselected precision
            // counts as 10. Each case value equals the digit count of the numeric example; the
            // lettered example has two fewer digits. A value outside 2 to 12 in steps of two shows
            // the 12 example. For 8 with the prefix the text is "e.g. SP 108 367"; without it,
            // "e.g.  4108 2367", with two spaces after "e.g.".
            if (OSPrecisionSelectedValue == null || OSPrecisionSelectedValue == "")
                precision = 10;
            else
                precision = GridReferenceHelper.GetPrecisionValue(OSPrecisionSelectedValue);
            string space = " ";
            bool UsePrefix = OSUsePrefixLettersBoxCheckBox;
            switch (precision)
            {
                case 2:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP";
                    else
                        OSPrecisionExample = "e.g. " + space + "4" + space + "2";
                    break;
                case 4:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "1" + space + "3";
                    else
                        OSPrecisionExample = "e.g. " + space + "41" + space + "23";
                    break;
                case 6:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "10" + space + "36";
                    else
                        OSPrecisionExample = "e.g. " + space + "410" + space + "236";
                    break;
                case 8:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "108" + space + "367";
                    else
                        OSPrecisionExample = "e.g. " + space + "4108" + space + "2367";
                    break;
                case 10:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "1085" + space + "3679";
                    else
                        OSPrecisionExample = "e.g. " + space + "41085" + space + "23679";
                    break;
                case 12:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "10853" + space + "36791";
                    else
                        OSPrecisionExample = "e.g. " + space + "410853" + space + "236791";
                    break;
                default:
                    if (UsePrefix)
                        OSPrecisionExample = "e.g. SP" + space + "10853" + space + "36791";
                    else
                        OSPrecisionExample = "e.g. " + space + "410853" + space + "236791";
                    break;
            }
        }
        private void ShowUtmCoordinateSample()
        {
            int precision;
            // An unselected precision counts as 1. The sample x and y are divided by the
            // multiplier with integer division, so coarser precisions drop trailing digits, and a
            // "0" is put in front of x. With a multiplier of 10, 692243/10 = 69224 and 4796456/10
            // = 479645, giving "e.g. Zone 31 069224 479645".
            if (UtmPrecisionSelectedItem == null || UtmPrecisionSelectedItem == "")
                precision = 1;
            else
                precision = (int)GridReferenceHelper.GetPrecisionMultiplier(UtmPrecisionSelectedItem);
            var x = 692243/precision;
            var y = 4796456/precision;
            var yPad = new StringBuilder();
            yPad.Append("0"); // Format prefix
            yPad.Append(x.ToString(CultureInfo.InvariantCulture));
            SampleUtm = string.Format("e.g. Zone 31 {0} {1}", yPad, y);
        }
        private void ShowIrishCoordinateSample()
        {
            int precision;
            int x;
            int y;
            string prefix = string.Empty;
            if (PrecisionIrelandSelectedItem == null || PrecisionIrelandSelectedItem == "")
                precision = 1;
            else
                precision = (int)GridReferenceHelper.GetPrecisionMultiplier(PrecisionIrelandSelectedItem);
            // The lettered form shows the same fixed sample at every precision. The numeric form
            // divides its pair with integer division and uses an empty prefix: a multiplier of 100
            // gives 303204/100 = 3032 and 191764/100 = 1917, shown as "e.g. 3032 1917".
            if(OrdnanceIrish)
            {
                x = 32;
                y = 917;
                prefix = "T0";
            }
            else
            {
                x = 303204/precision;
                y = 191764/precision;
            }

            SampleIrish = string.Format($"e.g. {prefix}{x} {y}");
        }
        private GP MakeIrishGP()
        {
            // The lettered form hands AdvancedIrish to GPGrid_OSI unparsed. The numeric form
            // parses both fields and scales them by the multiplier, and any parse failure
            // propagates to GetGP's catch.
            var precision = GridReferenceHelper.GetPrecisionMultiplier(PrecisionIrelandSelectedItem);
            if (OrdnanceIrish)
            {
                return new GP(new GPGrid_OSI
                {
                    stringCoordinateValue = AdvancedIrish,
                });
            }
            else
            {
                var easting = EastingIrish;
                var northing = NorthingIrish;
                var east = double.Parse(easting) * precision;
                var north = double.Parse(northing) * precision;
                return new GP(new GPGrid_OSINatGrid
                {
                    xValue = east,
                    yValue = north
                });
            }
        }
        #region Save and Restore
        void saveGPCurretDisplayType(GP Val)
        {
            IgpElement = Val.Save();
        }
        /// <summary>
        /// Held only as the IGPElement from Save: each get builds a new GP from IgpElement, and
        /// each set replaces IgpElement with the saved form of the value.
        /// </summary>
        public GP GPCurrentDisplayType
        {
            get => new GP(IgpElement);
            set => saveGPCurretDisplayType(value);
        }
        #endregion
        private void PositionError()
        {
            // VerifyDataEntered normally sets both flags itself. This call matters for the
            // NatGridUK early return, which exits before that reset.
            if (!editingWaypoint)
            {
                IsGoEnabled = false;
                IsAddWaypointEnabled = false;
            }
        }
        private async Task<bool> VerifyDataEntered()
        {
            bool verifyResult = false;
            // Apart from the early return for empty numeric GB fields, both button flags are set
            // to the result before it is returned.
            var gpType = inputCoordinateType.GridType;
            switch (gpType)
            {
                case "OS Grid":
                    var advancedCoordinate = OSPositionAdvanced;
                    var gpCentre = await GetCentreOfScreen();
                    // The lettered reference is valid only when a map centre exists and
                    // TransformOS accepts the text against it. On success, GetGP is awaited and
                    // the entry is shown in OSGB at precision 10 with spaces; otherwise the text
                    // is cleared.
                    if (gpCentre != null)
                    {
                        var gp = new GP(await GetCentreOfScreen());
                        if (gp != null && !string.IsNullOrEmpty(advancedCoordinate))
                        {
                            gp.ConvertTo(GPTypeNatGridUK);
                            var xV = gp.xValue;
                            var yV = gp.yValue;
                            double easting; double northing;
                            verifyResult = TransformOS.OSGBToNatGridUK(out easting, out northing, advancedCoordinate, xV, yV);
                        }
                    }
                    if (verifyResult)
                    {
                        var gp = await GetGP();      //gets gp as osgb
                        gp.ConvertTo(GPDatum.OSGB);
                        OSWatchCoordEnteredContent = gp.coordinatePoint.ToString(aPrecision: 10, aSpaces: true);
                    }
                    else
                    {
                        OSWatchCoordEnteredContent = "";
                    }
                    break;
                case "NatGridUK":
                    var eastingString = EastingOSPosition;
                    var northingString = NorthingOSPosition;
                    // Both numeric fields must be filled here, while GetGP itself would treat an
                    // empty one as 0.
                    if (string.IsNullOrEmpty(eastingString) || string.IsNullOrEmpty(northingString))
                        return false;
                    //will verify the user input data
                    long precision;
                    // A null selection is checked against a multiplier of 10; an empty string
                    // still goes to GetPrecisionMultiplier.
                    if (OSPrecisionSelectedValue == null)
                        precision = 10;
                    else
                        precision = GridReferenceHelper.GetPrecisionMultiplier(OSPrecisionSelectedValue);
                    verifyResult = GPGrid_NatGridUK.CheckCoordinateInput(eastingString, northingString, precision);
                    break;
                case "OS Lat/Long":
                    {
                        // Both lat/long forms validate only the vf1 text; the selected datum plays
                        // no part.
                        verifyResult = CoordinateParser.IsValid(currentCoordinate) ? true : false;
                    }
                    break;
                case "Lat/Long":
                    {
                        verifyResult = CoordinateParser.IsValid(currentCoordinate) ? true : false;
                    }
                    break;
                case "UTM":
                    verifyResult = GPGrid_UTM.CheckCoordinateInput(UtmX, UtmY, Zone);
                    break;
                case "OSI National Grid":
                    verifyResult = VerifyIrishInput();
                    break;
            }
            // Reset button state.
            IsGoEnabled = verifyResult;
            IsAddWaypointEnabled = verifyResult;
            return verifyResult;
        }
        private bool VerifyIrishInput()
        {
            // The overload is chosen by OrdnanceIrish: the easting and northing pair for the
            // numeric form, the single lettered string otherwise.
            if (!OrdnanceIrish)
                return GPGrid_OSI.CheckCoordinateInput(EastingIrish, NorthingIrish);
            else
                return GPGrid_OSI.CheckCoordinateInput(AdvancedIrish);
        }

        private string currentCoordinate
        {
            get
            {
                // Turns a null vf1 into an empty string, so the CoordinateParser calls here and in
                // GetGP never receive null.
                return (string.IsNullOrEmpty(vf1)) ? string.Empty : vf1;
            }
        }
        private bool useFraction
        {
            get
            {
                // Recomputed from vf1 on every read. GetGP and the tab setter test useSeconds
                // first, so text for which both hold is read as degrees, minutes and seconds.
                return CoordinateParser.UseFraction(currentCoordinate);
            }
        }
        private bool useSeconds
        {
            get
            {
                return CoordinateParser.UseSeconds(currentCoordinate);
            }
        }
    }
}
