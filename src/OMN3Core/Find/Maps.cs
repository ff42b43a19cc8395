/*
 * Provides two small types for finding places. ExtendedButton is a button with a bindable Tag of
 * any type that raises LongClicked when OnLongClick is called. Place is an XML-serializable name
 * with latitude, longitude and a list of custom name/value columns. Two places are equal when
 * their names match exactly and each coordinate lies within a relative tolerance. GetDistance
 * formats the distance from a given point to the place, or returns an empty string when no point
 * is given.
 */
using System.Xml.Serialization;
using Xamarin.Forms;
using System;
using System.IO;
using OMN2;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN3.Util;
using OMN3Core.Utils;

namespace OMN3Core.Find
{
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty TagProperty = BindableProperty.Create<ExtendedButton, object>(button => button.Tag, null);

        [System.ComponentModel.BindableAttribute(true)]
        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public event EventHandler LongClicked;

        public void OnLongClick() => LongClicked?.Invoke(this, EventArgs.Empty);
    }

    [Serializable]
    public class CustomColumn
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    public class Place: IEquatable<Place>
    {
        /// <summary>
        /// The list starts empty rather than null, so callers can add columns straight away.
        /// </summary>
        public Place()
        {
            CustomColumns = new System.Collections.Generic.List<CustomColumn>();
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double Lat { get; set; }
        [XmlAttribute]
        public double Lon { get; set; }

        public System.Collections.Generic.List<CustomColumn> CustomColumns { get; set; }

        public bool Equals(Place other)
        {
            // Equality is asymmetric in scale: AreEquals sizes its tolerance from this place's own
            // coordinate, not from the other place's.
            return (Name.Equals(other.Name, StringComparison.InvariantCulture) && AreEquals(Lat, other.Lat) && AreEquals(Lon, other.Lon));
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Lat.GetHashCode() ^ Lon.GetHashCode();
        }

        private Boolean AreEquals(double value1, double value2)
        {
            // The tolerance is relative: a latitude of 50 accepts a difference of up to 0.005,
            // while a coordinate of 0 only matches exactly 0.
            double epsilon = Math.Abs(value1 * .0001);
            return Math.Abs(value1 - value2) <= epsilon;
        }

        public string GetDistance(GP centreOfScreen)
        {
            if (centreOfScreen != null)
            {
                // The place's own coordinates are taken as WGS84, with longitude passed first.
                GP gpPlace = new GP(GPDatum.WGS84, Lon, Lat);
                GD gdPlace = new GD(centreOfScreen, gpPlace);
                return DisplayStrings.Distance(gdPlace);
            }
            else
	        {
                return "";
	        }
        }
    }
}
