/*
 * Holds the display settings for one waypoint marker: whether the icon, name, comment and
 * description show, the font, a relative size, and ARGB colours for the text and an optional
 * background. Each property setter stores the value and sets Dirty only when the value really
 * changes, so callers can read Dirty to learn that a setting was edited. The string constructor
 * fills the fields from a fixed set of named presets. ScaledSize and ScaledSizeHalf turn the
 * relative size into an integer width, optionally scaled by zoom, and the whole style round-trips
 * as zlib-compressed XML.
 */
using OMN2Core.Utils.Zlib;
using OMN3.Util;
using OMN3Core.Utils;
using SkiaSharp;
using Xamarin.Forms;

namespace OMN2.Models
{
	public class WpStyle
	{
		/// <summary>
		/// Base width unit for a marker at Size 1; ScaledSizeHalf multiplies Size by it and
		/// ScaledSize doubles that product.
		/// </summary>
		const int WaypointMarkerWidth = 50;

		/// <summary>
		/// Background defaults to alpha 76 out of 255 (about 30% opacity), and it starts switched
		/// off because _backgroundUse defaults to false.
		/// </summary>
		byte _backgroundAlpha = 76;
		byte _backgroundBlue;
		byte _backgroundGreen = 255;
		byte _backgroundRed = 255;
		bool _backgroundUse;
		string _font = "Arial";
		int _fontSize = 16;
		string _name = "";
		bool _showComment;
		bool _showDescription;
		bool _showIcon = true;
		bool _showName = true;
		/// <summary>
		/// Relative marker size; the presets use 0.25, 0.5 and 0.75, and ScaledSize turns it into a
		/// width.
		/// </summary>
		double _size = 0.5;
		/// <summary>
		/// Text defaults to fully opaque with every colour channel at zero.
		/// </summary>
		byte _textAlpha = 255;
		byte _textBlue;
		byte _textGreen;
		byte _textRed;

		/// <summary>
		/// Builds a style from the field defaults, which equal the "Medium Icon with Name" preset
		/// except that the name stays empty.
		/// </summary>
		public WpStyle()
		{
		}

		/// <summary>
		/// Starts true, so a newly built style counts as changed; every setter sets it again on a
		/// real change and none of them clears it.
		/// </summary>
		public bool Dirty { get; set; } = true;

		/// <summary>
		/// Small, Medium and Large presets set size 0.25, 0.5 or 0.75 with font 12, 16 or 20. "with
		/// Name" turns on the name label, and "with Name-Text" also turns on comment and
		/// description. A name matching no case leaves the field defaults and an empty Name.
		/// </summary>
		public WpStyle(string aName)
		{
			switch (aName)
			{
				// Both no-icon presets still set the medium size 0.5 and font 16.
				case "No Icon":
					_name = aName;
					_showIcon = false;
					_showName = false;
					_showComment = false;
					_showDescription = false;
					_size = 0.5;
					_fontSize = 16;
					Dirty = true;
					break;
				case "No Icon with Name":
					_name = aName;
					_showIcon = false;
					_showName = true;
					_showComment = false;
					_showDescription = false;
					_size = 0.5;
					_fontSize = 16;
					Dirty = true;
					break;
				case "Small Icon":
					_name = aName;
					_showIcon = true;
					_showName = false;
					_showComment = false;
					_showDescription = false;
					_size = 0.25;
					_fontSize = 12;
					Dirty = true;
					break;
				case "Medium Icon":
					_name = aName;
					_showIcon = true;
					_showName = false;
					_showComment = false;
					_showDescription = false;
					_size = 0.5;
					_fontSize = 16;
					Dirty = true;
					break;
				case "Large Icon":
					_name = aName;
					_showIcon = true;
					_showName = false;
					_showComment = false;
					_showDescription = false;
					_size = 0.75;
					_fontSize = 20;
					Dirty = true;
					break;
				case "Small Icon with Name":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = false;
					_showDescription = false;
					_size = 0.25;
					_fontSize = 12;
					Dirty = true;
					break;
				case "Medium Icon with Name":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = false;
					_showDescription = false;
					_size = 0.5;
					_fontSize = 16;
					Dirty = true;
					break;
				case "Large Icon with Name":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = false;
					_showDescription = false;
					_size = 0.75;
					_fontSize = 20;
					Dirty = true;
					break;
				case "Small Icon with Name-Text":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = true;
					_showDescription = true;
					_size = 0.25;
					_fontSize = 12;
					Dirty = true;
					break;
				case "Medium Icon with Name-Text":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = true;
					_showDescription = true;
					_size = 0.5;
					_fontSize = 16;
					Dirty = true;
					break;
				case "Large Icon with Name-Text":
					_name = aName;
					_showIcon = true;
					_showName = true;
					_showComment = true;
					_showDescription = true;
					_size = 0.75;
					_fontSize = 20;
					Dirty = true;
					break;
			}
		}

		/// <summary>
		/// Like every setter below, this returns early on an equal value so that Dirty marks only
		/// real edits.
		/// </summary>
		public string Name
		{
			get => _name;

			set
			{
				if (_name == value)
				{
					return;
				}

				_name = value;
				Dirty = true;
			}
		}

		public bool ShowIcon
		{
			get => _showIcon;

			set
			{
				if (_showIcon == value)
				{
					return;
				}

				_showIcon = value;
				Dirty = true;
			}
		}

		public bool ShowName
		{
			get => _showName;

			set
			{
				if (_showName == value)
				{
					return;
				}

				_showName = value;
				Dirty = true;
			}
		}

		public bool ShowDescription
		{
			get => _showDescription;

			set
			{
				if (_showDescription == value)
				{
					return;
				}

				_showDescription = value;
				Dirty = true;
			}
		}

		public bool ShowComment
		{
			get => _showComment;

			set
			{
				if (_showComment == value)
				{
					return;
				}

				_showComment = value;
				Dirty = true;
			}
		}

		public string Font
		{
			get => _font;

			set
			{
				if (_font == value)
				{
					return;
				}

				_font = value;
				Dirty = true;
			}
		}

		public int FontSize
		{
			get => _fontSize;

			set
			{
				if (_fontSize == value)
				{
					return;
				}

				_fontSize = value;
				Dirty = true;
			}
		}

		/// <summary>
		/// Exact double comparison: any different value, however close, marks the style dirty.
		/// </summary>
		public double Size
		{
			get => _size;
			set
			{
				if (_size == value)
				{
					return;
				}

				_size = value;
				Dirty = true;
			}
		}

		public byte TextAlpha
		{
			get => _textAlpha;

			set
			{
				if (_textAlpha == value)
				{
					return;
				}

				_textAlpha = value;
				Dirty = true;
			}
		}

		public byte TextRed
		{
			get => _textRed;

			set
			{
				if (_textRed == value)
				{
					return;
				}

				_textRed = value;
				Dirty = true;
			}
		}

		public byte TextGreen
		{
			get => _textGreen;

			set
			{
				if (_textGreen == value)
				{
					return;
				}

				_textGreen = value;
				Dirty = true;
			}
		}

		public byte TextBlue
		{
			get => _textBlue;

			set
			{
				if (_textBlue == value)
				{
					return;
				}

				_textBlue = value;
				Dirty = true;
			}
		}

		public bool BackgroundUse
		{
			get => _backgroundUse;

			set
			{
				if (_backgroundUse == value)
				{
					return;
				}

				_backgroundUse = value;
				Dirty = true;
			}
		}

		public byte BackgroundAlpha
		{
			get => _backgroundAlpha;

			set
			{
				if (_backgroundAlpha == value)
				{
					return;
				}

				_backgroundAlpha = value;
				Dirty = true;
			}
		}

		public byte BackgroundRed
		{
			get => _backgroundRed;

			set
			{
				if (_backgroundRed == value)
				{
					return;
				}

				_backgroundRed = value;
				Dirty = true;
			}
		}

		public byte BackgroundGreen
		{
			get => _backgroundGreen;

			set
			{
				if (_backgroundGreen == value)
				{
					return;
				}

				_backgroundGreen = value;
				Dirty = true;
			}
		}

		public byte BackgroundBlue
		{
			get => _backgroundBlue;

			set
			{
				if (_backgroundBlue == value)
				{
					return;
				}

				_backgroundBlue = value;
				Dirty = true;
			}
		}

		/// <summary>
		/// SKColor takes red, green, blue and then alpha, so the stored text channels are passed in
		/// that order.
		/// </summary>
		public SKColor TextSKColor()
		{
			return new SKColor(TextRed, TextGreen, TextBlue, TextAlpha);
		}

		public SKColor BackgroundSKColor()
		{
			return new SKColor(BackgroundRed, BackgroundGreen, BackgroundBlue, BackgroundAlpha);
		}

		/// <summary>
		/// Width is Size × 50 × 2, also multiplied by aZoom when map scaling is on; Size 0.5 gives
		/// 50, or 75 at zoom 1.5. The int cast drops any fraction.
		/// </summary>
		public int ScaledSize(double aZoom)
		{
			if (!StaticSettings.ScaleDataOnMap)
			{
				return (int)((_size * WaypointMarkerWidth) * 2);
			}

			return (int)((_size * WaypointMarkerWidth) * 2 * aZoom);
		}

		/// <summary>
		/// Half of ScaledSize before truncation: Size 0.5 at zoom 1.5 gives 37 (from 37.5) while
		/// ScaledSize gives 75, so twice this value can be one less than the full width.
		/// </summary>
		public int ScaledSizeHalf(double aZoom)
		{
			if (!StaticSettings.ScaleDataOnMap)
			{
				return (int)(_size * WaypointMarkerWidth);
			}

			return (int)((_size * WaypointMarkerWidth) * aZoom);
		}

		/// <summary>
		/// Serialises this style to XML text, then zlib-compresses that text;
		/// LoadFromCompressedBytes undoes both steps in reverse order.
		/// </summary>
		public byte[] SaveToCompressedBytes()
		{
			var s = SerializationHelper.XmlSerialize(this);
			return ZlibBytes.Zip(s);
		}

		/// <summary>
		/// The instance comes from the deserializer, not from the preset constructor, so the name
		/// alone sets no preset flags.
		/// </summary>
		public static WpStyle LoadFromCompressedBytes(byte[] aBytes)
		{
			var s = ZlibBytes.Unzip(aBytes);
			var v = SerializationHelper.XmlDeserialize<WpStyle>(s);
			return v;
		}
	}
}
