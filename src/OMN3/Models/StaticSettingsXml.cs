using System.Xml.Serialization;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN3.Map;
using OMN3Core.Interfaces;
using OMN3Core.Models;

namespace OMN3.Models
{
    /// <summary>
    ///     Serialized for use by public API, be very careful making changes to it.
    /// </summary>
    public class StaticSettingsXML
    {
        /// <summary>
        /// XmlSerializer writes each public field as an element named after it, so renaming or
        /// retyping a field breaks reading saved files. Null objects such as this one are left out.
        /// </summary>
        public MainWindowParameters MainWindowLogs;
        /// <summary>
        /// Keeps an element name containing a dot, which a C# field name cannot hold.
        /// </summary>
        [XmlElement(ElementName = "ClientSettingsProvider.ServiceUri")]
        public string ClientSettingsProviderServiceUri;
        public string Email;
        public string Password;
        public string GUID;
        public bool GoodSync;
        /// <summary>
        /// Zero when the element is absent, as for every numeric field without an initialiser.
        /// </summary>
        public int DbVersion;
        public string Token2;
        /// <summary>
        /// If true then use local directory for OMN2 packge download check
        /// </summary>
        public bool LocalNetworkUsePkgs;
        /// <summary>
        /// location in local network of OMN2 packages.
        /// </summary>
        public string LocalNetworkPkgsDir;
        /// <summary>
        /// when true save downloaded packages to local directory
        /// </summary>
        public bool LocalNetworkSaveToPkgsDir;
        public string PackagesFolder;
        public string UserSyncFolder;
        public bool DontShowDownloadAlert;
        public Location MapLocation;
        public double Zoom;
        public bool GPXOMN1StripExtension;
        public bool StreamingEnabled;
        public bool StreamingOnWiFiOnly;
        public bool GridLines;
        public bool GridNumbers;
        public bool LocalFileManagement;
        public bool CloudFileManagement;
        public bool ShowUserDataOnMap;
        public bool ForceSync;
        public bool AddAccuracyToTrackPointComment;
        public bool GrabHandleEditOnly;
        public bool GrabHandleOffSetX;
        public bool GrabHandleOffSetY;
        public GPHeightUnit HeightUnit;
        public GDDistanceUnit DistanceUnit;
        public int OsgbPrecision;
        public bool OsgbUsePrefixLetters;
        public bool OsgbUseSpaces;
        public int UtmPrecision;
        public int Lambert93Precision;
        public bool MarkersShowOnlyOne;
        public int IngPrecision;
        public bool IngUsePrefixLetter;
        public bool IngUseSpaces;

        #region Settings Tables

        #region Data View Columns Settings

        /// <summary>
        ///     Number of columns in mydata.xaml
        /// </summary>
        public const int Columns = 26;

        // for Columns Menu Add in case of new column
        public int ColumnsCount = Columns;
        /// <summary>
        /// Arrays found in the XML replace these initial ones; when they are absent the length-1
        /// arrays remain.
        /// </summary>
        public bool[] ColVisible = new bool[1];
        public string[] ColPosition = new string[1];
        public int[] ColWidth = new int[1];

        #endregion

        #region Statistic Boxes Settings

        public bool StatsViewMinimized;
        public byte SelectedRed;
        public byte SelectedGreen;
        public byte PrimaryHoverRed;
        public byte PrimaryHoverBlue;
        public byte SecondaryHoverRed;
        public byte SecondaryHoverBlue;
        public byte EditGreen;
        public byte EditBlue;
        /// <summary>
        /// Initialisers run before reading, so a file lacking an element keeps the value given
        /// here.
        /// </summary>
        public bool SelectedUse = true;
        public byte SelectedAlpha = 255; // new R,G,B and A allowing transparency to highlight selected items
        public int StatsViewState = 1;

        /// <summary>
        ///     Stats Items
        ///     { "Direction", "Speed", "Distance", "Altitude", "Grid Location", "Time" }...(allowed 9 cell!!!)}
        /// </summary>
        public string[] StatsItems = new[] { "Direction", "Speed", "Distance", "Altitude", "Grid Location", "Time" };

        /// <summary>
        /// With SelectedRed and SelectedGreen at 0, the default selection colour is opaque blue: R0
        /// G0 B255 A255.
        /// </summary>
        public byte SelectedBlue = 255;

        #endregion

        #endregion

        //this is true by default due to NDepend warning if Small serialized file
        public bool AutoSave = true;
        public bool ProtectedEdit = true;
        public bool GrabHandle = true;
        public bool PrimaryHoverUse = true;
        // new R,G.B and A allowing transparency to highlight selected items
        public bool SecondaryHoverUse = true;
        public bool EditUse = true;
        /// <summary>
        /// Default hover colours: primary R0 G255 B0 A255 and secondary R0 G127 B0 A255, both
        /// opaque greens; edit is R255 G0 B0 A255, opaque red.
        /// </summary>
        public byte PrimaryHoverAlpha = 255;
        public byte PrimaryHoverGreen = 255;
        public byte SecondaryHoverAlpha = 255;
        public byte SecondaryHoverGreen = 127;
        public byte EditAlpha = 255;
        public byte EditRed = 255;
        public string SupportedOrientation = "Auto";
        public string DefaultWpIcon = "Ball Blue";
        public string DefaultRtIcon = "Ball Blue";
        public string DefaultTkIcon = "Ball Blue";
        public string DefaultWpIconStyle = "Medium Icon";
        public string DefaultRtPtIconStyle = "No Icon";
        public string DefaultRtLineStyle = "Medium Cyan";
        public string DefaultTkIconStyle = "No Icon";
        public string DefaultTkLineStyle = "Medium Cyan";
        public GPDatum Datum = GPDatum.OSGB;
        public int RouteProfileHeight = 300;
        public int StandardStatsBarRows = 1;
        public int ExtendedStatsBarRows = 2;
        public string GpsIcon = "Sights Black";
        public int GpsIconSize = 20;
        public int GpsIconRThickness = 5;
        public int GpsMetres = 25;
        public int GpsSeconds = 60;
        public string GpsBaseFolder = "My Tracks";
        /// <summary>
        /// Default GPS icon colours: C is R0 G0 B255 with alpha 70, a translucent blue; R is R255
        /// G0 B0 A255, opaque red.
        /// </summary>
        public byte GpsIconCAlpha = 70;
        public byte GpsIconCBlue = 255;
        public bool GpsUseIcon;
        public byte GpsIconRAlpha = 255;
        public byte GpsIconRRed = 255;
        /// <summary>
        /// Define the maximum WhiteBrightness of a colour to provide 
        /// a white foreground to use for the colour.
        /// </summary>
        public double ForegroundColourWhiteBrightnessThreshold = 0.5;
        /// <summary>
        /// Define the minimum transparency of a colour to provide 
        /// a white foreground to use for the colour.
        /// </summary>
        public double ForegroundColourWhiteTransparencyThreshold = 100;

        public double MarkersDistance = 1;

        public byte GpsIconCRed;
        public byte GpsIconCGreen;
        public byte GpsIconRGreen;
        public byte GpsIconRBlue;
        public bool WinDeOsx;
        public bool WinGmOsx;
        public bool WinFindOsx;
        public bool WinMyMapsOsx;
        public bool WinPrintOsx;
        public bool WinSettingsOsx;
        public bool WinStylesLinesOsx;
        public bool WinStylesWpOsx;
        public bool WinIconManagerOsx;
        public bool WinEditOsx;

        /// <summary>
        /// Null until set, and left out of the XML while null.
        /// </summary>
        public string SelectedEstimatedTimeProfile;

        // This property allows a user to control if data outside
        // the map area is grayed out or not.
        public bool ScaleDataOnMap = true;

        // This property sets how much the map needs to be zoomed before
        // we start displaying outlines for points/routes
        public double MinZoomFactor = 2;
    }
}
