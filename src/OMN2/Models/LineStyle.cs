/*
 * Holds one map line style (a name, RGBA color, width and two marker flags) and flags every real
 * change in Dirty so save code knows when a write is needed. The name-taking constructor fills the
 * fields from a fixed table of presets, and any name it does not know leaves the defaults in
 * place. Colors are handed to drawing code as SkiaSharp or Xamarin.Forms colors. For storage the
 * whole object is XML-serialized and then zlib-compressed, and loading reverses those two steps in
 * the opposite order.
 */
using System.Xml.Serialization;
using Xamarin.Forms;

namespace OMN2.Models
{
    /// <summary>
    /// Data class for a line style
    /// </summary>
    public class LineStyle
    {
        #region Fields

        /// <summary>
        /// Color channels start at 0, so a style that gets no preset is opaque black.
        /// </summary>
        private byte _lineBlue;
        private byte _lineGreen;
        private byte _lineRed;
        /// <summary>
        /// 255 is fully opaque; only the Transparent presets lower it, to 76.
        /// </summary>
        private byte _lineAlpha = 255;
        private int _lineWidth = 3;
        private bool _markersArrow  = false;
        private bool _markersTick = false;
        /// <summary>
        /// This default stays when the constructor gets a name it does not know.
        /// </summary>
        private string _name = "Walking";

        #endregion

        #region Properties

        /// <summary>
        /// Starts true so a new style counts as unsaved, and every setter below raises it only when
        /// the stored value actually changes. Being a public read/write property, it is also
        /// written out by the XML serializer.
        /// </summary>
        public bool Dirty { get; set; } = true;

        #endregion

        #region Construction

        /// <summary>
        /// Generic constructor
        /// </summary>
        public LineStyle()
        {
        }

        /// <summary>
        /// Construct a line style from a string
        /// </summary>
        /// <param name="aName"></param>
        public LineStyle(string aName)
        {
            // Unknown or null names match no case, so for example "Banana" yields Name "Walking",
            // black (0,0,0,255) and width 3.
            switch (aName)
            {
                // Assigning Name already raises Dirty because it differs from "Walking", and the
                // color and width fields are written directly, bypassing their setters.
                case "Thin Cyan":
                    Name = "Thin Cyan";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 255;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 3;
                    break;

                // Thin presets use width 3, Medium 6 and Thick 12, and the same cyan, magenta,
                // navy-blue (0,0,128) and yellow colors repeat across the three groups.
                case "Thin Magenta":
                    Name = "Thin Magenta";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 0;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 3;
                    break;

                case "Thin Blue":
                    Name = "Thin Blue";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 0;
                    _lineBlue = 128;
                    _lineAlpha = 255;
                    _lineWidth = 3;
                    break;

                case "Thin Yellow":
                    Name = "Thin Yellow";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 255;
                    _lineBlue = 0;
                    _lineAlpha = 255;
                    _lineWidth = 3;
                    break;

                case "Medium Cyan":
                    Name = "Medium Cyan";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 255;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 6;
                    break;

                case "Medium Magenta":
                    Name = "Medium Magenta";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 0;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 6;
                    break;

                case "Medium Blue":
                    Name = "Medium Blue";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 0;
                    _lineBlue = 128;
                    _lineAlpha = 255;
                    _lineWidth = 6;
                    break;

                case "Medium Yellow":
                    Name = "Medium Yellow";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 255;
                    _lineBlue = 0;
                    _lineAlpha = 255;
                    _lineWidth = 6;
                    break;

                case "Thick Cyan":
                    Name = "Thick Cyan";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 255;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 12;
                    break;

                case "Thick Magenta":
                    Name = "Thick Magenta";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 0;
                    _lineBlue = 255;
                    _lineAlpha = 255;
                    _lineWidth = 12;
                    break;

                case "Thick Blue":
                    Name = "Thick Blue";
                    Dirty = true;
                    _lineRed = 0;
                    _lineGreen = 0;
                    _lineBlue = 128;
                    _lineAlpha = 255;
                    _lineWidth = 12;
                    break;

                case "Thick Yellow":
                    Name = "Thick Yellow";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 255;
                    _lineBlue = 0;
                    _lineAlpha = 255;
                    _lineWidth = 12;
                    break;

                // Transparent presets use alpha 76, about 30% opacity (76/255 ≈ 0.30), with width
                // 12. Most of them skip the explicit Dirty line, but the Name assignment still
                // raises it.
                case "Transparent Cyan":
                    Name = "Transparent Cyan";
                    _lineRed = 0;
                    _lineGreen = 255;
                    _lineBlue = 255;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;

                case "Transparent Magenta":
                    Name = "Transparent Magenta";
                    _lineRed = 255;
                    _lineGreen = 0;
                    _lineBlue = 255;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;

                case "Transparent Red":
                    Name = "Transparent Red";
                    _lineRed = 255;
                    _lineGreen = 0;
                    _lineBlue = 0;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;

                case "Transparent Blue":
                    Name = "Transparent Blue";
                    _lineRed = 0;
                    _lineGreen = 0;
                    _lineBlue = 128;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;

                case "Transparent Green":
                    Name = "Transparent Green";
                    _lineRed = 0;
                    _lineGreen = 255;
                    _lineBlue = 0;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;

                case "Transparent Yellow":
                    Name = "Transparent Yellow";
                    Dirty = true;
                    _lineRed = 255;
                    _lineGreen = 255;
                    _lineBlue = 0;
                    _lineAlpha = 76;
                    _lineWidth = 12;
                    break;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The setter flags Dirty only when the name really changes, so assigning the same name
        /// leaves the flag as it was.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// No preset sets either marker flag, so both stay false unless assigned later.
        /// </summary>
        public bool MarkersTick
        {
            get { return _markersTick; }
            set
            {
                if (_markersTick != value)
                {
                    _markersTick = value;
                    Dirty = true;
                }
            }
        }

        public bool MarkersArrow
        {
            get { return _markersArrow; }
            set
            {
                if (_markersArrow != value)
                {
                    _markersArrow = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// The four color setters share one pattern: they store the value and raise Dirty only when
        /// it differs from the current byte.
        /// </summary>
        public byte LineAlpha
        {
            get { return _lineAlpha; }
            set
            {
                if (_lineAlpha != value)
                {
                    _lineAlpha = value;
                    Dirty = true;
                }
            }
        }

        public byte LineRed
        {
            get { return _lineRed; }
            set
            {
                if (_lineRed != value)
                {
                    _lineRed = value;
                    Dirty = true;
                }

            }
        }

        public byte LineGreen
        {
            get { return _lineGreen; }
            set
            {
                if (_lineGreen != value)
                {
                    _lineGreen = value;
                    Dirty = true;
                }
            }
        }

        public byte LineBlue
        {
            get { return _lineBlue; }
            set
            {
                if (_lineBlue != value)
                {
                    _lineBlue = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Values below 1 are ignored without any error: setting 0 leaves a width of 3 at 3 and
        /// leaves Dirty untouched.
        /// </summary>
        public int LineWidth
        {
            get { return _lineWidth; }
            set
            {
                if (_lineWidth != value && value >= 1)
                {
                    _lineWidth = value;
                    Dirty = true;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// To format a style as a string to make it easy to hard code.
        /// </summary>
        /// <returns></returns>
        public new string ToString()
        {
            // Builds text shaped like one constructor case, for example "case \"Thick Blue\":Name
            // = Thick Blue; _lineRed = 0; _lineGreen = 0; _lineBlue = 128; _lineAlpha = 255;
            // _lineWidth = 12;break;". Because it is declared with new rather than override, it
            // runs only when called through a LineStyle-typed reference.
            return string.Format("case \"{0}\":Name = {1}; _lineRed = {2}; _lineGreen = {3}; _lineBlue = {4}; _lineAlpha = {5}; _lineWidth = {6};break;",
                _name, _name, _lineRed, _lineGreen, _lineBlue, _lineAlpha, _lineWidth);
        }

        /// <summary>
        /// Get a SkiaSharp.SKColor formatted color.
        /// </summary>
        /// <returns></returns>
        public SkiaSharp.SKColor LineSKColor()
        {
            // SKColor takes its byte channels in red, green, blue, alpha order.
            return new SkiaSharp.SKColor (LineRed, LineGreen, LineBlue, LineAlpha);
        }

        /// <summary>
        /// Get a Xamarin.Forms.Color formatted color.
        /// </summary>
        /// <returns></returns>
        public Color LineColor()
        {
            // The int overload of FromRgba scales each channel from 0–255 to 0–1, so an alpha of
            // 76 becomes about 0.298.
            return Color.FromRgba ((int)LineRed, (int)LineGreen, (int)LineBlue, (int)LineAlpha);
        }

        /// <summary>
        /// XML text first, then zlib, and LoadFromCompressedBytes must undo these in reverse order.
        /// </summary>
        public byte[] SaveToCompressedBytes ()
        {
            var xml = OMN3Core.Utils.SerializationHelper.XmlSerialize<LineStyle> (this);
            var bytes = OMN2Core.Utils.Zlib.ZlibBytes.Zip (xml);
            return bytes;
        }

        /// <summary>
        /// The serializer builds the object through the parameterless constructor and public
        /// setters, so Dirty comes back as whatever value was stored.
        /// </summary>
        public static LineStyle LoadFromCompressedBytes (byte[] aBytes)
        {
            var s = OMN2Core.Utils.Zlib.ZlibBytes.Unzip (aBytes);
            var lineStyle = OMN3Core.Utils.SerializationHelper.XmlDeserialize<LineStyle> (s);
            return lineStyle;
        }

        #endregion

    }
}
