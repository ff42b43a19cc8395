/*
 * Keeps the application's saved settings as static properties over one shared StaticSettingsXML
 * record. Initialize loads that record from the config directory, and SaveAsync writes it back.
 * Most properties pass straight through to a field of the record. Others convert stored bytes to
 * SkiaSharp or Xamarin colours, encrypt or decrypt account values, or turn out-of-range stored
 * values into defaults. Initialize must complete before other members are read, because the record
 * is null until it is loaded. Colour setters call Refresh so the window redraws, and the instance
 * file-management properties go through the base view model's SetProperty.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;
using System.IO;
using System.Runtime.InteropServices;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN3.Map;
using OMN3.Models;
using OMN3.ViewModels;
using Forms9Patch;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Services;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3.Utils;
using omn3Functions.Shared.Suppot.Interfaces;
using OMN3Core.Utils;
using SkiaSharp;

namespace OMN3.Util
{
	/// <summary>
	/// Derives from BaseViewModel so that the few instance properties can take part in binding,
	/// while all the state they touch stays in the static record.
	/// </summary>
	public class StaticSettings : BaseViewModel
	{
        /// <summary>
        /// The single record behind the properties below. It stays null until Initialize has loaded
        /// it, so any member that dereferences it without a null check throws
        /// NullReferenceException if used earlier.
        /// </summary>
        private static StaticSettingsXML _staticSettingsXml;

        /// <summary>
        /// Created once, when the type is first used, and shared by every caller.
        /// </summary>
        public static AppResourceManager AppResources { get; } = new AppResourceManager();

        public static MainWindowParameters MainWindowLogs
        {
            get => _staticSettingsXml.MainWindowLogs;
            set => _staticSettingsXml.MainWindowLogs = value;
        }

        /// <summary>
        /// Writes into the shared record, then keeps at least one of local or cloud management
        /// switched on. Assigning true to the two derived properties below does not force them to
        /// true: their setters ignore the value and recompute it from the record, so those two
        /// lines only refresh them.
        /// </summary>
        public bool LocalFileManagement
        {
            get => _staticSettingsXml.LocalFileManagement;
            set
            {
                // Passing the record member by ref works only because LocalFileManagement is a
                // field of StaticSettingsXML, since a property cannot be passed by ref.
                SetProperty(ref _staticSettingsXml.LocalFileManagement, value);
                // Example: cloud is already off and local is now set to false, so cloud is
                // switched on through its own setter, which runs the same check and refresh. The
                // result is local false and cloud true.
                if (!LocalFileManagement && !CloudFileManagement) CloudFileManagement = true;
                LocalAndCloudFileManagement = true;
                LocalXorCloudFileManagement = true;
            }
        }

        /// <summary>
        /// Mirror of LocalFileManagement: turning cloud off while local is off switches local back
        /// on.
        /// </summary>
        public bool CloudFileManagement
        {
            get => _staticSettingsXml.CloudFileManagement;
            set
            {
                SetProperty(ref _staticSettingsXml.CloudFileManagement, value);
                if (!LocalFileManagement && !CloudFileManagement) LocalFileManagement = true;
                LocalAndCloudFileManagement = true;
                LocalXorCloudFileManagement = true;
            }
        }

        /// <summary>
        /// True only when local is on and cloud is off. Read-only, so it needs no change handling.
        /// </summary>
        public static bool JustLocalFileManagement
        {
            get => _staticSettingsXml.LocalFileManagement && !_staticSettingsXml.CloudFileManagement;
        }
        public static bool JustCloudFileManagement
        {
            get => _staticSettingsXml.CloudFileManagement && !_staticSettingsXml.LocalFileManagement;
        }

        /// <summary>
        /// Cached value used by SetProperty. Both the getter and the setter overwrite it from the
        /// record, so it is never the source of truth.
        /// </summary>
        bool _localAndCloudFileManagement = false;
        public bool LocalAndCloudFileManagement
        {
            get
            {
                // Recomputed on every read. Example: local true and cloud true give true, and
                // after cloud is set to false the next read gives false.
                _localAndCloudFileManagement = _staticSettingsXml.CloudFileManagement && _staticSettingsXml.LocalFileManagement;
                return _localAndCloudFileManagement;
            }
            // The assigned value is discarded, and the recomputed both-on state is stored instead.
            set => SetProperty(ref _localAndCloudFileManagement, _staticSettingsXml.CloudFileManagement && _staticSettingsXml.LocalFileManagement);
        }

        /// <summary>
        /// Cached value for the exclusive-or state, overwritten from the record on every read and
        /// write in the same way as the both-on cache.
        /// </summary>
        bool _localXorCloudFileManagement = false;
        public bool LocalXorCloudFileManagement
        {
            get
            {
                // True when exactly one of the two is on. Example: local true and cloud false give
                // true, while both on give false.
                _localXorCloudFileManagement = _staticSettingsXml.CloudFileManagement ^ _staticSettingsXml.LocalFileManagement;
                return _localXorCloudFileManagement;
            }
            set => SetProperty(ref _localXorCloudFileManagement, _staticSettingsXml.CloudFileManagement ^ _staticSettingsXml.LocalFileManagement);
        }

        /// <summary>
        /// The getter returns false whatever is stored, while the setter still writes the record,
        /// so the stored value is kept but never read back through this property.
        /// </summary>
        public static bool PrimaryHoverUse { get => false; set => _staticSettingsXml.PrimaryHoverUse = value; }
        public static bool SelectedUse { get => _staticSettingsXml.SelectedUse; set => _staticSettingsXml.SelectedUse = value; }
        /// <summary>
        /// Same shape as PrimaryHoverUse: the getter is always false and the setter writes the
        /// record.
        /// </summary>
        public static bool SecondaryHoverUse { get => false; set => _staticSettingsXml.SecondaryHoverUse = value; }
        public static bool EditUse { get => _staticSettingsXml.EditUse; set => _staticSettingsXml.EditUse = value; }

        /// <summary>
        /// Builds an SKColor directly from the four stored bytes, passed in red, green, blue, alpha
        /// order.
        /// </summary>
        public static SKColor PrimaryHoverSKColor
        {
            get => new SKColor(
                _staticSettingsXml.PrimaryHoverRed,
                _staticSettingsXml.PrimaryHoverGreen,
                _staticSettingsXml.PrimaryHoverBlue,
                _staticSettingsXml.PrimaryHoverAlpha);
        }

        /// <summary>
        /// The getter hands the bytes as 0 to 255 integers to Color.FromRgba. Xamarin Color
        /// components are doubles from 0 to 1, so the setter scales each by 255 and truncates to a
        /// byte. Example: a component of 0.5 becomes 127.5 and is stored as 127.
        /// </summary>
        public static Color PrimaryHoverColor
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.PrimaryHoverRed,
                (int)_staticSettingsXml.PrimaryHoverGreen,
                (int)_staticSettingsXml.PrimaryHoverBlue,
                (int)_staticSettingsXml.PrimaryHoverAlpha);
            set
            {
                _staticSettingsXml.PrimaryHoverAlpha = (byte)(value.A * 255);
                _staticSettingsXml.PrimaryHoverRed = (byte)(value.R * 255);
                _staticSettingsXml.PrimaryHoverGreen = (byte)(value.G * 255);
                _staticSettingsXml.PrimaryHoverBlue = (byte)(value.B * 255);
                // Redraws the window and map so the new colour shows without waiting for another
                // change.
                Refresh();
            }
        }
        /// <summary>
        /// Raw stored channel bytes, read-only, for callers that need the numbers rather than a
        /// colour object.
        /// </summary>
        public static byte PrimaryHoverColorA { get => _staticSettingsXml.PrimaryHoverAlpha; }
        public static byte PrimaryHoverColorR { get => _staticSettingsXml.PrimaryHoverRed; }
        public static byte PrimaryHoverColorG { get => _staticSettingsXml.PrimaryHoverGreen; }
        public static byte PrimaryHoverColorB { get => _staticSettingsXml.PrimaryHoverBlue; }

        /// <summary>
        /// Same byte-to-SKColor conversion as the primary hover colour, reading the Selected
        /// fields.
        /// </summary>
        public static SKColor SelectedSKColor
        {
            get => new SKColor(
                _staticSettingsXml.SelectedRed,
                _staticSettingsXml.SelectedGreen,
                _staticSettingsXml.SelectedBlue,
                _staticSettingsXml.SelectedAlpha);
        }

        /// <summary>
        /// Same round trip as PrimaryHoverColor, including the truncation by the byte cast, over
        /// the Selected fields.
        /// </summary>
        public static Color SelectedColor
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.SelectedRed,
                (int)_staticSettingsXml.SelectedGreen,
                (int)_staticSettingsXml.SelectedBlue,
                (int)_staticSettingsXml.SelectedAlpha);
            set
            {
                _staticSettingsXml.SelectedAlpha = (byte)(value.A * 255);
                _staticSettingsXml.SelectedRed = (byte)(value.R * 255);
                _staticSettingsXml.SelectedGreen = (byte)(value.G * 255);
                _staticSettingsXml.SelectedBlue = (byte)(value.B * 255);
                Refresh();
            }
        }

        public static byte SelectedColorA { get => _staticSettingsXml.SelectedAlpha; }
        public static byte SelectedColorR { get => _staticSettingsXml.SelectedRed; }
        public static byte SelectedColorG { get => _staticSettingsXml.SelectedGreen; }
        public static byte SelectedColorB { get => _staticSettingsXml.SelectedBlue; }

        /// <summary>
        /// Same conversion as the other SKColor getters, for the secondary hover fields.
        /// </summary>
        public static SKColor SecondaryHoverSKColor
        {
            get => new SKColor(
                _staticSettingsXml.SecondaryHoverRed,
                _staticSettingsXml.SecondaryHoverGreen,
                _staticSettingsXml.SecondaryHoverBlue,
                _staticSettingsXml.SecondaryHoverAlpha);
        }

        /// <summary>
        /// Same scaling and Refresh behaviour as PrimaryHoverColor, for the secondary hover fields.
        /// </summary>
        public static Color SecondaryHoverColor
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.SecondaryHoverRed,
                (int)_staticSettingsXml.SecondaryHoverGreen,
                (int)_staticSettingsXml.SecondaryHoverBlue,
                (int)_staticSettingsXml.SecondaryHoverAlpha);
            set
            {
                _staticSettingsXml.SecondaryHoverAlpha = (byte)(value.A * 255);
                _staticSettingsXml.SecondaryHoverRed = (byte)(value.R * 255);
                _staticSettingsXml.SecondaryHoverGreen = (byte)(value.G * 255);
                _staticSettingsXml.SecondaryHoverBlue = (byte)(value.B * 255);
                Refresh();
            }
        }
        public static byte SecondaryHoverColorA { get => _staticSettingsXml.SecondaryHoverAlpha; }
        public static byte SecondaryHoverColorR { get => _staticSettingsXml.SecondaryHoverRed; }
        public static byte SecondaryHoverColorG { get => _staticSettingsXml.SecondaryHoverGreen; }
        public static byte SecondaryHoverColorB { get => _staticSettingsXml.SecondaryHoverBlue; }

        /// <summary>
        /// SKColor form of the GpsIconC bytes, which the GpsIconC property below also reads and
        /// writes.
        /// </summary>
        public static SKColor GpsIconCSkColor
        {
            get => new SKColor(
                _staticSettingsXml.GpsIconCRed,
                _staticSettingsXml.GpsIconCGreen,
                _staticSettingsXml.GpsIconCBlue,
                _staticSettingsXml.GpsIconCAlpha);
        }

        /// <summary>
        /// The setter scales the 0 to 1 components to bytes and calls Refresh, like the other
        /// colour setters.
        /// </summary>
        public static Color GpsIconC
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.GpsIconCRed,
                (int)_staticSettingsXml.GpsIconCGreen,
                (int)_staticSettingsXml.GpsIconCBlue,
                (int)_staticSettingsXml.GpsIconCAlpha);
            set
            {
                _staticSettingsXml.GpsIconCAlpha = (byte)(value.A * 255);
                _staticSettingsXml.GpsIconCRed = (byte)(value.R * 255);
                _staticSettingsXml.GpsIconCGreen = (byte)(value.G * 255);
                _staticSettingsXml.GpsIconCBlue = (byte)(value.B * 255);
                Refresh();
            }
        }

        /// <summary>
        /// SKColor form of the GpsIconR bytes, which the GpsIconR property below writes.
        /// </summary>
        public static SKColor GpsIconRSkColor
        {
            get => new SKColor(
                _staticSettingsXml.GpsIconRRed,
                _staticSettingsXml.GpsIconRGreen,
                _staticSettingsXml.GpsIconRBlue,
                _staticSettingsXml.GpsIconRAlpha);
        }

        /// <summary>
        /// Same conversion and Refresh as GpsIconC, over the GpsIconR fields.
        /// </summary>
        public static Color GpsIconR
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.GpsIconRRed,
                (int)_staticSettingsXml.GpsIconRGreen,
                (int)_staticSettingsXml.GpsIconRBlue,
                (int)_staticSettingsXml.GpsIconRAlpha);
            set
            {
                _staticSettingsXml.GpsIconRAlpha = (byte)(value.A * 255);
                _staticSettingsXml.GpsIconRRed = (byte)(value.R * 255);
                _staticSettingsXml.GpsIconRGreen = (byte)(value.G * 255);
                _staticSettingsXml.GpsIconRBlue = (byte)(value.B * 255);
                Refresh();
            }
        }

        /// <summary>
        /// Builds the SKColor from the four Edit bytes in red, green, blue, alpha order.
        /// </summary>
        public static SKColor EditSKColor
        {
            get
            {
                var skcolor = new SKColor(
                _staticSettingsXml.EditRed,
                _staticSettingsXml.EditGreen,
                _staticSettingsXml.EditBlue,
                _staticSettingsXml.EditAlpha);
                return skcolor;
            }
        }

        /// <summary>
        /// Same round trip as the other colour properties: integer bytes on read, components times
        /// 255 truncated on write, then Refresh.
        /// </summary>
        public static Color EditColor
        {
            get => Color.FromRgba(
                (int)_staticSettingsXml.EditRed,
                (int)_staticSettingsXml.EditGreen,
                (int)_staticSettingsXml.EditBlue,
                (int)_staticSettingsXml.EditAlpha);
            set
            {
                _staticSettingsXml.EditAlpha = (byte)(value.A * 255);
                _staticSettingsXml.EditRed = (byte)(value.R * 255);
                _staticSettingsXml.EditGreen = (byte)(value.G * 255);
                _staticSettingsXml.EditBlue = (byte)(value.B * 255);
                Refresh();
            }
        }

        /// <summary>
        /// Saves the estimated-time data first and then writes the record to OMNDir. If the first
        /// save throws, the record is not written.
        /// </summary>
        public static async Task SaveAsync()
        {
			try
            {
                await EstimatedTimeViewModel.SaveAsync();
                await OMN3.Models.StaticSettingsXMLHelper.Save(OMNDir, _staticSettingsXml);
            }
            catch (Exception ex)
            {
                // Any failure is logged, and whatever LoggingHelper.LogException returns is thrown
                // in place of the caught exception.
                var msg = LoggingHelper.LogException(ex);
                throw (msg);
            }
        }

        /// <summary>
        /// Needs IDEWindow to be registered with Startup.ServiceProvider, because the resolved
        /// window is used without a null check.
        /// </summary>
        private static void Refresh()
        {
            var win = Startup.ServiceProvider.GetService<IDEWindow>();
            win.Refresh();
            // Sets the shared repaint flag in addition to refreshing the window.
            StaticDataNew.ForceRepaint = true;
        }

        //******************************************** Static properties **********************************

        // Saved in _staticSettingsXml - most of the values here are saved to file. Most are really static properties!
        public static Location MapLocation
        {
            // Initialize replaces this with a new Location when it is null or its MapTypeId is
            // below 1.
            get => _staticSettingsXml.MapLocation;
            set => _staticSettingsXml.MapLocation = value;
        }

        /// <summary>
        /// Writes the record directly, without the at-least-one-on rule or the derived-property
        /// refresh done by the instance LocalFileManagement setter.
        /// </summary>
        public static bool LocalFileManagementStatic
        {
            get => _staticSettingsXml.LocalFileManagement;
            set => _staticSettingsXml.LocalFileManagement = value;
        }
        /// <summary>
        /// Direct static write, without the rule that keeps local or cloud on.
        /// </summary>
        public static bool CloudFileManagementStatic
        {
            get => _staticSettingsXml.CloudFileManagement;
            set => _staticSettingsXml.CloudFileManagement = value;
        }

        /// <summary>
        /// True only for Miles. Setting false stores Km, so any other stored unit reads as false
        /// and becomes Km on the next write.
        /// </summary>
        public static bool UnitsDistanceImperial
        {
            get { return (_staticSettingsXml.DistanceUnit == GDDistanceUnit.Miles); }
            set { _staticSettingsXml.DistanceUnit = value ? GDDistanceUnit.Miles : GDDistanceUnit.Km; }
        }

        /// <summary>
        /// Opposite sense of UnitsDistanceImperial. Setting true stores Km and setting false stores
        /// Miles.
        /// </summary>
        public static bool UnitsDistanceImperialInverted
        {
            get { return !(_staticSettingsXml.DistanceUnit == GDDistanceUnit.Miles); }
            set { _staticSettingsXml.DistanceUnit = !value ? GDDistanceUnit.Miles : GDDistanceUnit.Km; }
        }

        /// <summary>
        /// True only for Feet. Setting false stores Metres.
        /// </summary>
        public static bool UnitsHeightImperial
        {
            get { return (_staticSettingsXml.HeightUnit == GPHeightUnit.Feet); }
            set { _staticSettingsXml.HeightUnit = value ? GPHeightUnit.Feet : GPHeightUnit.Metres; }
        }

        /// <summary>
        /// Opposite sense of UnitsHeightImperial. Setting true stores Metres.
        /// </summary>
        public static bool UnitsHeightImperialInverted
        {
            get { return !(_staticSettingsXml.HeightUnit == GPHeightUnit.Feet); }
            set { _staticSettingsXml.HeightUnit = !value ? GPHeightUnit.Feet : GPHeightUnit.Metres; }
        }

        public static string SupportedOrientation
        {
            get => _staticSettingsXml.SupportedOrientation;
            set => _staticSettingsXml.SupportedOrientation = value;
        }
        /// <summary>
        /// Row counts are stored as given, with no range check here.
        /// </summary>
        public static int StandardStatsBarRows
        {
            get => _staticSettingsXml.StandardStatsBarRows;
            set => _staticSettingsXml.StandardStatsBarRows = value;
        }
        public static int ExtendedStatsBarRows
        {
            get => _staticSettingsXml.ExtendedStatsBarRows;
            set => _staticSettingsXml.ExtendedStatsBarRows = value;
        }
        public static string GpsIcon
        {
            get => _staticSettingsXml.GpsIcon;
            set => _staticSettingsXml.GpsIcon = value;
        }

        public static int GpsIconSize
        {
            get => _staticSettingsXml.GpsIconSize;
            set => _staticSettingsXml.GpsIconSize = value;
        }

        public static bool GpsUseIcon
        {
            get => _staticSettingsXml.GpsUseIcon;
            set => _staticSettingsXml.GpsUseIcon = value;
        }

        public static string SelectedEstimatedTimeProfile
        {
            get => _staticSettingsXml.SelectedEstimatedTimeProfile;
            set => _staticSettingsXml.SelectedEstimatedTimeProfile = value;
        }


        public static int GpsIconRThickness
        {
            get => _staticSettingsXml.GpsIconRThickness;
            set => _staticSettingsXml.GpsIconRThickness = value;
        }

        /// <summary>
        /// Plain pass-through. No minimum or maximum is applied to the stored value.
        /// </summary>
        public static int GpsMetres
        {
            get => _staticSettingsXml.GpsMetres;
            set => _staticSettingsXml.GpsMetres = value;
        }
        public static int GpsSeconds
        {
            get => _staticSettingsXml.GpsSeconds;
            set => _staticSettingsXml.GpsSeconds = value;
        }
        public static string GpsBaseFolder
        {
            get => _staticSettingsXml.GpsBaseFolder;
            set => _staticSettingsXml.GpsBaseFolder = value;
        }

        /// <summary>
        /// The getter builds a new Credential from the decrypted Email and Password. The setter
        /// encrypts each through those properties, and it dereferences value, so a null Credential
        /// throws.
        /// </summary>
        public static Credential Credentials
        {
            get => new Credential(Email, Password);
            set
            {
                Email = value.Email;
                Password = value.Password;
            }
        }
        /// <summary>
        /// Only stores the flag. Nothing here acts on it.
        /// </summary>
        public static bool ForceSync
        {
            get => _staticSettingsXml.ForceSync;
            set
            {
                _staticSettingsXml.ForceSync = value;
            }
        }
        public static double ForegroundColourWhiteBrightnessThreshold
        {
            get => _staticSettingsXml.ForegroundColourWhiteBrightnessThreshold;
            set => _staticSettingsXml.ForegroundColourWhiteBrightnessThreshold = value;
        }
        public static double ForegroundColourWhiteTransparencyThreshold
        {
            get => _staticSettingsXml.ForegroundColourWhiteTransparencyThreshold;
            set => _staticSettingsXml.ForegroundColourWhiteTransparencyThreshold = value;
        }

        /// <summary>
        /// Stored as given. Unlike Zoom, no lower bound is substituted on read.
        /// </summary>
        public static double MinZoomFactor
        {
            get => _staticSettingsXml.MinZoomFactor;

            set => _staticSettingsXml.MinZoomFactor = value;
        }
        public static bool ScaleDataOnMap
        {
            get => _staticSettingsXml.ScaleDataOnMap;

            set => _staticSettingsXml.ScaleDataOnMap = value;
        }

        #region Default icons

        /// <summary>
        /// Default icon names, each stored and returned unchanged.
        /// </summary>
        public static string DefaultWpIcon
        {
            get => _staticSettingsXml.DefaultWpIcon;
            set => _staticSettingsXml.DefaultWpIcon = value;
        }

        public static string DefaultRtIcon
        {
            get => _staticSettingsXml.DefaultRtIcon;
            set => _staticSettingsXml.DefaultRtIcon = value;
        }
        public static string DefaultTkIcon
        {
            get => _staticSettingsXml.DefaultTkIcon;
            set => _staticSettingsXml.DefaultTkIcon = value;
        }

        #endregion

        public static string Email
        {
            get
            {
                // Returns an empty string when the record is not loaded or no email is stored, so
                // callers never get null from here.
                if (_staticSettingsXml?.Email == null) return "";
                return Encryption.Decrypt(_staticSettingsXml.Email);
            }
            set
            {
                // Writes made before Initialize are silently dropped rather than throwing.
                if (_staticSettingsXml == null) return;
                _staticSettingsXml.Email = Encryption.Encrypt(value); //only the local xml is encrypted
            }
        }

        public static string Password

        {
            get
            {
                // Same rules as Email: an empty string when nothing is stored, otherwise the
                // decrypted value.
                if (_staticSettingsXml?.Password == null) return "";
                return Encryption.Decrypt(_staticSettingsXml.Password);
            }
            set
            {
                // Dropped before Initialize. Otherwise the encrypted form is stored in the record.
                if (_staticSettingsXml == null) return;
                _staticSettingsXml.Password = Encryption.Encrypt(value);  //only the local xml is encrypted
            }

        }

        // Store it here only when webservices respond positively to UserId query
        // if we were not unauthorized
        public static long UserId
        {
            get
            {
                // Minus one means no user id is stored. Otherwise the decrypted text is parsed
                // with the invariant culture into a 32-bit integer and widened to long.
                if (_staticSettingsXml?.Token2 == null) return -1;
                return Convert.ToInt32(Encryption.Decrypt(_staticSettingsXml.Token2), CultureInfo.InvariantCulture);
            }
            set
            {
                if (_staticSettingsXml == null) return;
                // Stored as the encrypted decimal text of the value, which the getter parses back.
                _staticSettingsXml.Token2 = Encryption.Encrypt(value.ToString());  //only the local xml is encrypted

            }
        }
        public static bool IsLoggedIn
        {
            // Only positive ids count, so the minus one default and zero both read as logged out.
            get { return UserId > 0; }
        }
        public static bool GoodSync
        {
            get => _staticSettingsXml.GoodSync;
            set => _staticSettingsXml.GoodSync = value;
        }

        public static bool AutoSave
        {
            get => _staticSettingsXml.AutoSave;
            set
            {
                // The timer is switched together with the flag, so StaticDataNew.AutoSaveTimer
                // must already exist when this is set.
                _staticSettingsXml.AutoSave = value;
                StaticDataNew.AutoSaveTimer.Enabled = value;
            }
        }

        public static int DbVersion
        {
            get => _staticSettingsXml.DbVersion;
            set => _staticSettingsXml.DbVersion = value;
        }

        //OMN1 files:
        public static bool LocalNetworkUsePkgs
        {
            get => _staticSettingsXml.LocalNetworkUsePkgs;
            set => _staticSettingsXml.LocalNetworkUsePkgs = value;
        }
        public static string LocalNetworkPkgsDir
        {
            get => _staticSettingsXml.LocalNetworkPkgsDir;
            set => _staticSettingsXml.LocalNetworkPkgsDir = value;
        }
        public static bool LocalNetworkSaveToPkgsDir
        {
            get => _staticSettingsXml.LocalNetworkSaveToPkgsDir;
            set => _staticSettingsXml.LocalNetworkSaveToPkgsDir = value;
        }
        public static string PackagesFolder
        {
            // Null-safe on read, so this returns null before Initialize. The setter has no such
            // guard.
            get { return _staticSettingsXml?.PackagesFolder; }
            set { _staticSettingsXml.PackagesFolder = value; }
        }

        public static double Zoom
        {
            // Stored values below 0.05, including zero and negatives, read as 1. Example: 0.02
            // reads as 1, and 0.05 reads as 0.05. The setter stores the value unchanged, so a
            // value read back can differ from the one written.
            get => (_staticSettingsXml.Zoom < 0.05 ? 1: _staticSettingsXml.Zoom);
            set => _staticSettingsXml.Zoom = value;
        }
        /// <summary>
        /// Plain pass-through to the record field of the same name.
        /// </summary>
        public static bool GPXOMN1StripExtension {
            get => _staticSettingsXml.GPXOMN1StripExtension;
            set => _staticSettingsXml.GPXOMN1StripExtension = value;
        }
        public static bool StreamingEnabled
        {
            get => _staticSettingsXml.StreamingEnabled;
            set => _staticSettingsXml.StreamingEnabled = value;
        }
        public static bool StreamingOnWiFiOnly
        {
            get => _staticSettingsXml.StreamingOnWiFiOnly;
            set => _staticSettingsXml.StreamingOnWiFiOnly = value;
        }
        public static bool GridLines
        {
            get => _staticSettingsXml.GridLines;
            set => _staticSettingsXml.GridLines = value;
        }
        public static bool GridNumbers
        {
            get => _staticSettingsXml.GridNumbers;
            set => _staticSettingsXml.GridNumbers = value;
        }
        /// <summary>
        /// The window flags from here to WinEditOsx are each a plain pass-through to the record
        /// field of the same name.
        /// </summary>
        public static bool WinDeOsx
        {
            get => _staticSettingsXml.WinDeOsx;
            set => _staticSettingsXml.WinDeOsx = value;
        }
        public static bool WinGmOsx
        {
            get => _staticSettingsXml.WinGmOsx;
            set => _staticSettingsXml.WinGmOsx = value;
        }
        public static bool WinFindOsx
        {
            get => _staticSettingsXml.WinFindOsx;
            set => _staticSettingsXml.WinFindOsx = value;
        }
        public static bool WinMyMapsOsx
        {
            get => _staticSettingsXml.WinMyMapsOsx;
            set => _staticSettingsXml.WinMyMapsOsx = value;
        }
        public static bool WinPrintOsx
        {
            get => _staticSettingsXml.WinPrintOsx;
            set => _staticSettingsXml.WinPrintOsx = value;
        }
        public static bool WinSettingsOsx
        {
            get => _staticSettingsXml.WinSettingsOsx;
            set => _staticSettingsXml.WinSettingsOsx = value;
        }
        public static bool WinStylesLinesOsx
        {
            get => _staticSettingsXml.WinStylesLinesOsx;
            set => _staticSettingsXml.WinStylesLinesOsx = value;
        }
        public static bool WinStylesWpOsx
        {
            get => _staticSettingsXml.WinStylesWpOsx;
            set => _staticSettingsXml.WinStylesWpOsx = value;
        }
        public static bool WinIconManagerOsx
        {
            get => _staticSettingsXml.WinIconManagerOsx;
            set => _staticSettingsXml.WinIconManagerOsx = value;
        }
        public static bool WinEditOsx
        {
            get => _staticSettingsXml.WinEditOsx;
            set => _staticSettingsXml.WinEditOsx = value;
        }

        /// <summary>
        /// Grab handle flags are stored as given. The offsets are booleans, not distances.
        /// </summary>
        public static bool GrabHandle { 
            get => _staticSettingsXml.GrabHandle; 
            set => _staticSettingsXml.GrabHandle = value; 
        }
        public static bool GrabHandleOffSetX
        {
            get => _staticSettingsXml.GrabHandleOffSetX; 
            set => _staticSettingsXml.GrabHandleOffSetX = value;
        }
        public static bool GrabHandleOffSetY
        {
            get => _staticSettingsXml.GrabHandleOffSetY;
            set => _staticSettingsXml.GrabHandleOffSetY = value;
        }
        public static string DefaultWpIconStyle
        {
            get => _staticSettingsXml.DefaultWpIconStyle;
            set => _staticSettingsXml.DefaultWpIconStyle = value;
        }
        public static string DefaultRtPtIconStyle
        {
            get => _staticSettingsXml.DefaultRtPtIconStyle;
            set => _staticSettingsXml.DefaultRtPtIconStyle = value;
        }
        public static string DefaultRtLineStyle
        {
            get => _staticSettingsXml.DefaultRtLineStyle;
            set => _staticSettingsXml.DefaultRtLineStyle = value;
        }
        public static string DefaultTkIconStyle
        {
            get => _staticSettingsXml.DefaultTkIconStyle;
            set => _staticSettingsXml.DefaultTkIconStyle = value;
        }
        public static string DefaultTkLineStyle
        {
            get => _staticSettingsXml.DefaultTkLineStyle;
            set => _staticSettingsXml.DefaultTkLineStyle = value;
        }
        /// <summary>
        /// Plain pass-through to the record.
        /// </summary>
        public static bool AddAccuracyToTrackPointComment
        {
            get => _staticSettingsXml.AddAccuracyToTrackPointComment;
            set => _staticSettingsXml.AddAccuracyToTrackPointComment = value;
        }
        public static bool ProtectedEdit
        {
            get => _staticSettingsXml.ProtectedEdit;
            set => _staticSettingsXml.ProtectedEdit = value;
        }
        public static bool GrabHandleEditOnly
        {
            get { return _staticSettingsXml.GrabHandleEditOnly; }
            set { _staticSettingsXml.GrabHandleEditOnly = value; }
        }

        public static string GUID
        {
            get
            {
                // A null or empty stored value is replaced by a new Guid string written into the
                // record, so later reads return the same value and the next SaveAsync persists it.
                if (string.IsNullOrEmpty(_staticSettingsXml.GUID))
                    _staticSettingsXml.GUID = Guid.NewGuid().ToString();
                return _staticSettingsXml.GUID;
            }
            set
            {
                // Overwrites any stored value, including with null or an empty string, which makes
                // the next read generate a fresh one.
                _staticSettingsXml.GUID = value;
            }
        }  //The GUID is created the first time it is asked for

        public static bool StreamingNow(int aMapTypeID)
        {
            if (aMapTypeID == 18) return true;  //Topo 50 assumed to be on SD card

            // With streaming on, a Wi-Fi connection gives true. Without Wi-Fi, Wi-Fi-only gives
            // false, and otherwise a cellular connection gives true. Streaming off, or no
            // connection at all, falls through to false.
            if (StreamingEnabled && CoreDeviceServices.ConnectivityWiFi)
                return true;
            else if (StreamingEnabled && StreamingOnWiFiOnly && !CoreDeviceServices.ConnectivityWiFi)
                return false;
            else if (StreamingEnabled && !StreamingOnWiFiOnly && CoreDeviceServices.ConnectivityCellular)
                return true;
            return false;
        }

        public static bool OsgbUseSpaces
        {
            get => _staticSettingsXml.OsgbUseSpaces;
            set => _staticSettingsXml.OsgbUseSpaces = value;
        }

        public static GPDatum Datum
        {
            // Stored values not above zero, such as a record that never set one, read as OSGB. The
            // setter stores whatever it is given.
            get => _staticSettingsXml.Datum > 0 ? _staticSettingsXml.Datum : GPDatum.OSGB;
            set => _staticSettingsXml.Datum = value;
        }

        /// <summary>
        /// Direct access to the stored unit, which the imperial boolean properties above also read
        /// and write.
        /// </summary>
        public static GDDistanceUnit DistanceUnit
        {
            get => _staticSettingsXml.DistanceUnit;
            set => _staticSettingsXml.DistanceUnit = value;
        }

        public static GPHeightUnit HeightUnit
        {
            get => _staticSettingsXml.HeightUnit;
            set => _staticSettingsXml.HeightUnit = value;
        }
        /// <summary>
        /// Precision values are stored as given, with no range check here.
        /// </summary>
        public static int OsgbPrecision
        {
            get => _staticSettingsXml.OsgbPrecision;
            set => _staticSettingsXml.OsgbPrecision = value;
        }

        public static bool OsgbUsePrefixLetters
        {
            get => _staticSettingsXml.OsgbUsePrefixLetters;
            set => _staticSettingsXml.OsgbUsePrefixLetters = value;
        }

        public static int UtmPrecision
        {
            get => _staticSettingsXml.UtmPrecision;
            set => _staticSettingsXml.UtmPrecision = value;
        }

        public static int Lambert93Precision
        {
            get => _staticSettingsXml.Lambert93Precision;
            set => _staticSettingsXml.Lambert93Precision = value;
        }
        /// <summary>
        /// Plain pass-through. No range is enforced on the distance.
        /// </summary>
        public static double MarkersDistance
        {
            get => _staticSettingsXml.MarkersDistance;
            set => _staticSettingsXml.MarkersDistance = value;
        }
        public static bool MarkersShowOnlyOne
        {
            get => _staticSettingsXml.MarkersShowOnlyOne;
            set => _staticSettingsXml.MarkersShowOnlyOne = value;
        }
        public static int RouteProfileHeight
        {
            get => _staticSettingsXml.RouteProfileHeight;
            set => _staticSettingsXml.RouteProfileHeight = value;
        }

        public static int IngPrecision
        {
            get => _staticSettingsXml.IngPrecision;
            set => _staticSettingsXml.IngPrecision = value;
        }

        public static bool IngUsePrefixLetter
        {
            get => _staticSettingsXml.IngUsePrefixLetter;
            set => _staticSettingsXml.IngUsePrefixLetter = value;
        }

        public static bool IngUseSpaces
        {
            get => _staticSettingsXml.IngUseSpaces;
            set => _staticSettingsXml.IngUseSpaces = value;
        }
        //Used to display route data 
        public static bool[] ColVisible
        {
            // Arrays are returned by reference, so changing an element changes the record itself
            // without going through the setter.
            get => _staticSettingsXml.ColVisible;
            set => _staticSettingsXml.ColVisible = value;
        }

        /// <summary>
        /// Same shared-array behaviour as ColVisible.
        /// </summary>
        public static string[] ColPosition { 
            get => _staticSettingsXml.ColPosition;
            set => _staticSettingsXml.ColPosition = value;
        }

        /// <summary>
        /// Same shared-array behaviour as ColVisible.
        /// </summary>
        public static int[] ColWidth
        {
            get => _staticSettingsXml.ColWidth;
            set => _staticSettingsXml.ColWidth = value;
        }
        /// <summary>
        /// Same shared-array behaviour as ColVisible.
        /// </summary>
        public static string[] StatsItems
        {
            get => _staticSettingsXml.StatsItems;
            set => _staticSettingsXml.StatsItems = value;
        } 

        public static int StatsViewState
        {
            get => _staticSettingsXml.StatsViewState; 
            set => _staticSettingsXml.StatsViewState = value;
        } 
        public static bool StatsViewMinimized
        {
            get => _staticSettingsXml.StatsViewMinimized;
            set => _staticSettingsXml.StatsViewMinimized = value;
        } 

        // OMN setup values  
        #region OMN Setup parameters

        public static string OMNDir { get; set; }   //full path to the Config directory
        /// <summary>
        /// These folder paths live only in memory and are not part of the record, so SaveAsync
        /// never writes them. Initialize sets OMNDir, GazetteersFolder and MyMaps.
        /// </summary>
        public static string ServerFolder { get; set; }
        public static string UserFolder { get; set; }
        public static string GazetteersFolder { get; set; }
        public static string MyMaps { get; set; }
        public static bool DontShowDownloadAlert
        {
            get => _staticSettingsXml.DontShowDownloadAlert;
            set => _staticSettingsXml.DontShowDownloadAlert = value;
        } 
        
        public static string UsersSyncFolder_GPX { get; set; }

        /// <summary>
        /// Same test as IsLoggedIn: any positive UserId.
        /// </summary>
        public static bool ValidUserId { get { return (UserId > 0); } }
        /// <summary>
        /// Recomputed from UserId on each read, so it follows any change to the stored token.
        /// </summary>
        public static string LongUserId { get => UserIDHelper.GetLongUserId(UserId); }
        /// <summary>
        /// Checks the stored encrypted strings rather than decrypted values, and it throws if read
        /// before Initialize.
        /// </summary>
        public static bool ValidCredentials { get { return !(string.IsNullOrEmpty(_staticSettingsXml.Email) || string.IsNullOrEmpty(_staticSettingsXml.Password)); } }
        #endregion

        /// <summary>
        /// Order matters: the config path first, then the load, then the packages folder check,
        /// which can prompt the user, and finally the folders that depend on PackagesFolder.
        /// </summary>
        public static async Task Initialize()
        {
            // Must be set before the load, since the record is read from here and SaveAsync later
            // writes back here.
            OMNDir = GetConfigPath();
            _staticSettingsXml = await StaticSettingsXMLHelper.Load(OMNDir);

            // May show a dialog and request shutdown. Otherwise it leaves PackagesFolder pointing
            // at a usable or default folder.
            await SetPackagesFolder();

            // A stored MapTypeId below 1 is treated like a missing location and replaced by a new
            // default Location.
            if (_staticSettingsXml.MapLocation == null || _staticSettingsXml.MapLocation.MapTypeId <1) _staticSettingsXml.MapLocation = new Location();

            // CreateDirectory does nothing when the folder already exists. GazetteersFolder then
            // gets the same folder's full path.
            Directory.CreateDirectory(Path.Combine(PackagesFolder,"findplace"));
            GazetteersFolder = new DirectoryInfo(Path.Combine(PackagesFolder, @"findplace")).FullName;
            // Cleared on every start, since MyMaps is not stored in the record.
            MyMaps = "";
        }

        /// <summary>
        /// Checks that a folder really allows writing, reading back and deleting, rather than only
        /// existing.
        /// </summary>
        static bool TestReadWrite(String folderPath)
        {
            try
            {
                // Writes one known line to a fixed-name file in the folder, reads the first line
                // back and compares the two.
                string testString = "Melvatra Outdoor Map Navigator test file";
                string path = Path.Combine(folderPath, "Melvatra-OMN-test.txt");
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.WriteLine(testString);
                }
                bool success = false;
                using (StreamReader reader = new StreamReader(path))
                {
                    string line = reader.ReadLine();
                    success = (String.Compare(line, testString) == 0);
                }
                // Deletes the probe file and checks again, so a folder that allows creating but
                // not deleting reports false.
                if (File.Exists(path))
                    File.Delete(path);
                if (File.Exists(path))
                    return false;
                else
                    return success;
            }
            catch
            {
                // Any exception, such as a missing folder or access denied, becomes false instead
                // of propagating.
                return false;
            }

        }
        /// <summary>
        /// Keeps the stored packages folder if it exists and passes TestReadWrite. Otherwise it
        /// asks the user, and either falls back to the default or shuts down.
        /// </summary>
        private static async Task SetPackagesFolder()
        {
            if (!string.IsNullOrEmpty(_staticSettingsXml.PackagesFolder))
            {
                // check for accessabillity
                if (Directory.Exists(_staticSettingsXml.PackagesFolder) && TestReadWrite(_staticSettingsXml.PackagesFolder)) return;
                
                else
                {
                    bool useDefault =true;
                    // The awaited answer is true for Yes, which means resetting to the default
                    // folder.
                    var alertTask = await MessageBoxShared.ShowQuestionAsync("The directory for your map data " + _staticSettingsXml.PackagesFolder + " can not be accessed. Press Yes to reset your map directory to the default setting, or No to close OMN.", "Map Data directory not found.");
                    useDefault = alertTask;

                    // Cleared before either branch runs, so the record no longer holds the
                    // inaccessible path.
                    _staticSettingsXml.PackagesFolder = "";

                    if (!useDefault)
                    {
                        // On No, shutdown is requested and DontSaveSettings is raised. The return
                        // skips the default assignment below.
                        Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IXFService>().ShutDown();
                        StaticDataNew.DontSaveSettings = true;
                        return;
                    }
                }
            }

             // Reached when no folder is stored or the user chose Yes. The default is
             // OMN3LocalData from IAppSettings, combined under the config path.
             _staticSettingsXml.PackagesFolder = Path.Combine(GetConfigPath(),Startup.ServiceProvider.GetService<IAppSettings>().OMN3LocalData);

        }

        public static string TracklogGPX()
        {
            // Built fresh on each call from the config path, so it follows any change in
            // IAppSettings.DataDirectory.
            return Path.Combine(GetConfigPath(), "tracklog.gpx");
        }

        public static string TracklogTxt()
        {
            return Path.Combine(GetConfigPath(), "tracklog.txt");
        }

        //Uses as the flag to determine whether full close down of OMN (in background mode survive enough to be able to write out back the last session states
        public static string StartupTxt()
        {
            // Placed in the config directory alongside the tracklog files.
            return Path.Combine(GetConfigPath(), "StartupChecker.txt");
        }
        /// <summary>
        /// Returns the config folder under IAppSettings.DataDirectory. IAppSettings must be
        /// registered, because it is resolved again and used without a null check on every call,
        /// including by Initialize and the path helpers above.
        /// </summary>
        public static string GetConfigPath()
        {
            string folderOMN = "";
            var appSettings = Startup.ServiceProvider.GetService<IAppSettings>();
            {
                    folderOMN = Path.Combine(appSettings.DataDirectory, @"config");
            }
            return folderOMN;

        }
        /// <summary>
        /// Builds a path under the common application data folder. The My Documents branch runs
        /// only if that combined path comes out empty.
        /// </summary>
        public static string GetOldConfigPath()
        {

            string folderOMN = "";
            string folderMyDocuments = "";
            {
                folderOMN = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                folderOMN = Path.Combine(folderOMN, @"Outdoor Map Navigator");
                if (folderOMN == "")
                {
                    folderMyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    folderOMN = Path.Combine(folderMyDocuments, @"Outdoor Map Navigator");
                }
            }
            return folderOMN;

        }
        /// <summary>
        /// Computes the same path as GetOldConfigPath, afresh on each read.
        /// </summary>
        public static string MapDataPath
        {
            get {
                string folderOMN = "";
                string folderMyDocuments = "";
                {
                    folderOMN = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    folderOMN = Path.Combine(folderOMN, @"Outdoor Map Navigator");
                    if (folderOMN == "")
                    {
                        folderMyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        folderOMN = Path.Combine(folderMyDocuments, @"Outdoor Map Navigator");
                    }
                }
                return folderOMN;
            }
        }

        /// <summary>
        /// Hands the shared record to the helper to reset its colour fields. Nothing here calls
        /// Refresh, so the display keeps the old colours until something else triggers a redraw.
        /// </summary>
        public static void ResetDefaultColourSettings()
        {
            StaticSettingsXMLHelper.ResetDefaultColourSettings(_staticSettingsXml);
        }

    }
}
