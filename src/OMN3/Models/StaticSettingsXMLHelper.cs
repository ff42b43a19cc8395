using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using omn3Functions.Shared.Suppot.Utils;
using OMN3.Utils;

namespace OMN3.Models
{
    /// <summary>
    /// Reads and writes StaticSettingsXML as Settings.xml in the config folder. The file is
    /// written to a temporary file first and then moved over the old one, so a failed write
    /// leaves the previous settings in place.
    /// </summary>
    public static class StaticSettingsXMLHelper
    {
        public const string FileName = "Settings.xml";

        private static readonly object _fileLock = new object();

        public static Task Save(string aConfigPath, StaticSettingsXML aSettings)
        {
            try
            {
                // Set by a reset once Settings.xml has been deleted, so the settings still in
                // memory are not written back.
                if (StaticDataNew.DontSaveSettings || aSettings == null)
                    return Task.CompletedTask;

                lock (_fileLock)
                {
                    Directory.CreateDirectory(aConfigPath);
                    var path = Path.Combine(aConfigPath, FileName);
                    var tempPath = path + ".tmp";
                    var serializer = new XmlSerializer(typeof(StaticSettingsXML));
                    using (var stream = File.Create(tempPath))
                    {
                        serializer.Serialize(stream, aSettings);
                    }
                    File.Move(tempPath, path, true);
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// A missing file gives the defaults. A file that cannot be read is logged and also gives
        /// the defaults, so a damaged Settings.xml does not stop the app from starting.
        /// </summary>
        public static Task<StaticSettingsXML> Load(string aConfigPath)
        {
            StaticSettingsXML settings = null;
            var path = Path.Combine(aConfigPath, FileName);
            lock (_fileLock)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        var serializer = new XmlSerializer(typeof(StaticSettingsXML));
                        using (var stream = File.OpenRead(path))
                        {
                            settings = (StaticSettingsXML)serializer.Deserialize(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogException("Settings.xml could not be read; defaults are used.");
                        settings = null;
                    }
                }
            }

            if (settings == null)
            {
                settings = new StaticSettingsXML();
                // A new settings file shows every waypoint information column, and grid
                // references at a precision the Coordinates picker offers.
                settings.OsgbPrecision = settings.IngPrecision = settings.UtmPrecision = settings.Lambert93Precision = 10;
                settings.ColVisible = new bool[StaticSettingsXML.Columns];
                for (int i = 0; i < settings.ColVisible.Length; i++)
                    settings.ColVisible[i] = true;
            }

            ExtendColumns(settings);
            return Task.FromResult(settings);
        }

        /// <summary>
        /// Puts back the default highlight, edit and GPS marker colours that the field initialisers
        /// of StaticSettingsXML give.
        /// </summary>
        public static void ResetDefaultColourSettings(StaticSettingsXML aSettings)
        {
            var defaults = new StaticSettingsXML();

            aSettings.SelectedUse = defaults.SelectedUse;
            aSettings.SelectedRed = defaults.SelectedRed;
            aSettings.SelectedGreen = defaults.SelectedGreen;
            aSettings.SelectedBlue = defaults.SelectedBlue;
            aSettings.SelectedAlpha = defaults.SelectedAlpha;

            aSettings.PrimaryHoverUse = defaults.PrimaryHoverUse;
            aSettings.PrimaryHoverRed = defaults.PrimaryHoverRed;
            aSettings.PrimaryHoverGreen = defaults.PrimaryHoverGreen;
            aSettings.PrimaryHoverBlue = defaults.PrimaryHoverBlue;
            aSettings.PrimaryHoverAlpha = defaults.PrimaryHoverAlpha;

            aSettings.SecondaryHoverUse = defaults.SecondaryHoverUse;
            aSettings.SecondaryHoverRed = defaults.SecondaryHoverRed;
            aSettings.SecondaryHoverGreen = defaults.SecondaryHoverGreen;
            aSettings.SecondaryHoverBlue = defaults.SecondaryHoverBlue;
            aSettings.SecondaryHoverAlpha = defaults.SecondaryHoverAlpha;

            aSettings.EditUse = defaults.EditUse;
            aSettings.EditRed = defaults.EditRed;
            aSettings.EditGreen = defaults.EditGreen;
            aSettings.EditBlue = defaults.EditBlue;
            aSettings.EditAlpha = defaults.EditAlpha;

            aSettings.GpsIconCRed = defaults.GpsIconCRed;
            aSettings.GpsIconCGreen = defaults.GpsIconCGreen;
            aSettings.GpsIconCBlue = defaults.GpsIconCBlue;
            aSettings.GpsIconCAlpha = defaults.GpsIconCAlpha;
            aSettings.GpsIconRRed = defaults.GpsIconRRed;
            aSettings.GpsIconRGreen = defaults.GpsIconRGreen;
            aSettings.GpsIconRBlue = defaults.GpsIconRBlue;
            aSettings.GpsIconRAlpha = defaults.GpsIconRAlpha;
        }

        /// <summary>
        /// Column arrays saved before a column was added are shorter than Columns; the new columns
        /// are added as visible with the default width.
        /// </summary>
        private static void ExtendColumns(StaticSettingsXML aSettings)
        {
            int count = StaticSettingsXML.Columns;
            var visible = aSettings.ColVisible ?? new bool[0];
            var position = aSettings.ColPosition ?? new string[0];
            var width = aSettings.ColWidth ?? new int[0];

            if (visible.Length < count)
            {
                int old = visible.Length;
                Array.Resize(ref visible, count);
                for (int i = old; i < count; i++) visible[i] = true;
            }
            if (position.Length < count)
            {
                int old = position.Length;
                Array.Resize(ref position, count);
                for (int i = old; i < count; i++) position[i] = i.ToString();
            }
            if (width.Length < count)
            {
                int old = width.Length;
                Array.Resize(ref width, count);
                for (int i = old; i < count; i++) width[i] = -1;
            }

            aSettings.ColVisible = visible;
            aSettings.ColPosition = position;
            aSettings.ColWidth = width;
            aSettings.ColumnsCount = count;
        }
    }
}
