/*
 * Holds one point as OSGB latitude, longitude and height in decimal degrees, built from decimal
 * input, from degree-minute-second input or from a stored IGPElement. ToString turns each axis
 * back into hemisphere, degrees, minutes and rounded whole seconds, while ToString(int) prints the
 * raw decimals. ConvertToGeneric passes UK national grid, OSGB and WGS84 targets straight to
 * GPConvert and reaches any other target through a temporary WGS84 point. Save, CustomSaveToStream
 * and CustomLoadFromStream carry the same three values, and the stream reader depends on the exact
 * order the writer uses.
 */
using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_OSGBLatLon : IPersistObject<IGPElement>, IGP
    {
        private const double PI = 3.141592653589793;
        private double height = 0;
        private double latitude = 0;
        private double longitude = 0;

        /// <summary>
        /// Written as the second int32 of each stream record, right after objTypeValue.
        /// </summary>
        private int ObjVersion = 100;

        // Implement Interface method
        public int objTypeValue { get; } = 103;
        
        public string GridType { get; }= "OS Lat/Long";

        // Constructors
        public GPGrid_OSGBLatLon()
        {
            latitude = 0;
            longitude = 0;
            height = 0;
        }

        public GPGrid_OSGBLatLon(IGPElement igpElement)
        {
            int aObjType = igpElement.ObjType;
            latitude = igpElement.Latitude;
            longitude = igpElement.Longitude;
            height = igpElement.Height;
        }

        /// <summary>
        /// Only latitude and longitude are set here, so height keeps its field initializer of 0.
        /// </summary>
        public GPGrid_OSGBLatLon(double latitudeValue, double longitudeValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
        }

        public GPGrid_OSGBLatLon(double latitudeValue, double longitudeValue, double heightValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = heightValue;
        }

        /// <summary>
        /// Minutes and seconds are folded into degrees as (min * 60 + sec) / 3600, so 51, 30, 36
        /// gives 51 + 1836 / 3600 = 51.51; height stays 0.
        /// </summary>
        public GPGrid_OSGBLatLon(double latDegree, double latMin, double latSec,
                        double longDegree, double longMin, double longSec)
        {
            // The sign of the degrees is applied to the whole value, so minutes and seconds always
            // move away from zero; a degree value of -0 counts as negative, so 0° 30' S is entered
            // as -0, 30, 0.
            latitude = (double.IsNegative(latDegree) ? -1 : 1) * (Math.Abs(latDegree) +
                                    ((latMin * 60 + latSec) / 3600));

            longitude = (double.IsNegative(longDegree) ? -1 : 1) * (Math.Abs(longDegree) +
                                    ((longMin * 60 + longSec) / 3600));
        }

        public GPGrid_OSGBLatLon(double latDegree, double latMin, double latSec, double longDegree,
            double longMin, double longSec, double heightValue)
        {
            // As in the six-argument constructor, minutes and seconds take the sign of the
            // degrees, so -1° 30' gives -1.5.
            latitude = (double.IsNegative(latDegree) ? -1 : 1) * (Math.Abs(latDegree) + (latMin * 60 + latSec) / 3600);
            longitude = (double.IsNegative(longDegree) ? -1 : 1) * (Math.Abs(longDegree) + (longMin * 60 + longSec) / 3600);
            height = heightValue;
        }

        public double latitudeValue
        {
            get { return latitude; }
            set { latitude = value; }
        }

        public double longitudeValue
        {
            get { return longitude; }
            set { longitude = value; }
        }

        public string ToString(int aPrecision, bool aSpaces = true)
        {
            throw new NotImplementedException();
        }
        public string Easting(bool aConvert = true)
        {
            throw new NotImplementedException();
        }
        public string Northing(bool aConvert = true)
        {
            throw new NotImplementedException();
        }
        public string ToStringUnit()
        {
            var aOutStr = "Latitude/Longitude (OSGB)";
            return aOutStr;
        }

        public double heightValue
        {
            get { return height; }
            set { height = value; }
        }
        /// <summary>
        /// The x axis maps to longitude and the y axis to latitude, so generic code reading xValue
        /// and yValue gets east-west first, then north-south.
        /// </summary>
        public double xValue
        {
            get { return longitude; }
            set { longitude = value; }
        }
        public double yValue
        {
            get { return latitude; }
            set { latitude = value; }
        }

        /// <summary>
        /// For example, 51.5 and -0.25 give N 51°30'0" W 0°15'0"; minutes and seconds are not
        /// zero-padded.
        /// </summary>
        public override string ToString()
        {
            string aNS;
            double value;
            int Deg, Min;
            double tempFloat, fSec;
            char DEGREE = '\u00B0', MINUTES = '\'', SECONDS = '"';

            // latitude
            value = latitude;
            // Zero and positive values are labelled N. Negative values are mirrored so the integer
            // casts below truncate a positive number.
            if (value < 0)
            {
                aNS = "S";
                value = -value;    // negative value, get opposite value
            }
            else
            {
                aNS = "N";
            }

            tempFloat = value;
            Deg = (int)tempFloat;
            tempFloat = (tempFloat - Deg) * 60;
            Min = (int)tempFloat;
            fSec = (tempFloat - Min) * 60;
            // Math.Round with no mode rounds halves to even, so 30.5 seconds becomes 30 and 31.5
            // becomes 32.
            fSec = Math.Round(fSec, 0);

            // Rounding can reach 60 seconds, and carrying it can then make 60 minutes. For
            // example, 51.9999 gives 51 degrees, about 59.994 minutes and about 59.64 seconds. The
            // seconds round to 60, which carries to 52°0'0".
            if (fSec == 60)
            {
                Min++;
                fSec = 0;
            }

            if (Min == 60)
            {
                Deg++;
                Min = 0;
            }

            string aLat = aNS + " " + Deg.ToString() + DEGREE +
                                  Min.ToString() + MINUTES + fSec.ToString() + SECONDS;

            // longitude
            value = longitude;
            // The same steps as for latitude, with E for zero or positive values and W for
            // negatives.
            if (value < 0)
            {
                aNS = "W";
                value = -value;    // negative value, get opposite value
            }
            else
            {
                aNS = "E";
            }

            tempFloat = value;
            Deg = (int)tempFloat;
            tempFloat = (tempFloat - Deg) * 60;
            Min = (int)tempFloat;
            fSec = (tempFloat - Min) * 60;
            fSec = Math.Round(fSec, 0);

            if (fSec == 60)
            {
                Min++;
                fSec = 0;
            }

            if (Min == 60)
            {
                Deg++;
                Min = 0;
            }

            string aLongtitude = aNS + " " + Deg.ToString() + DEGREE +
                                        Min.ToString() + MINUTES + fSec.ToString() + SECONDS;
            
            string aStr = aLat + " " + aLongtitude;
            return aStr;
        }
        
        /// <summary>
        /// Converts directly to the listed target types; any other target is reached through
        /// WGS84.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_NatGridUK)
            {
                // In the three direct branches GPConvert receives a ref to a local variable, so
                // the caller's targetPoint variable is not reassigned and the returned point
                // carries the result.
                GPGrid_NatGridUK aTargetPoint = (GPGrid_NatGridUK)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_OSGB)
            {
                GPGrid_OSGB aTargetPoint = (GPGrid_OSGB)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_WGS84)
            {
                GPGrid_WGS84 aTargetPoint = (GPGrid_WGS84)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }

            // This point is first converted into a fresh WGS84 point. That point's own
            // ConvertToGeneric then receives the caller's ref and produces the final result.
            GPGrid_WGS84 temp = new GPGrid_WGS84();
            GPConvert.ConvertToSpecific(this, ref temp);
            return temp.ConvertToGeneric(ref targetPoint);
        }

        // Implement the Interface method
        public enGridType iGridType
        {
            get
            {
                return enGridType.OSGBLatLon;
            }
        }

        /// <summary>
        /// Fills ObjType, Latitude, Longitude and Height, the same fields the IGPElement
        /// constructor reads back.
        /// </summary>
        public IGPElement Save()
        {
            IGPElement elem = new IGPElement();
            elem.ObjType = objTypeValue;
            elem.Latitude = latitude;
            elem.Longitude = longitude;
            elem.Height = height;

            return elem;
        }

        /// <summary>
        /// The record layout is int32 type, int32 version, then latitude, longitude and height as
        /// doubles; CustomLoadFromStream must read in this order.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(objTypeValue);
            aWriter.Write(ObjVersion);
            aWriter.Write(latitude);
            aWriter.Write(longitude);
            aWriter.Write(height);
        }

        public void CustomLoadFromStream(BinaryReader aReader)
        {
            // The two header ints are consumed so that the three doubles that follow line up with
            // the order written by CustomSaveToStream.
            int aObjectType = aReader.ReadInt32();

            int aVersion = aReader.ReadInt32();

            double latValue = aReader.ReadDouble();
            latitude = latValue;

            double longValue = aReader.ReadDouble();
            longitude = longValue;

            double heightvalue = aReader.ReadDouble();
            height = heightvalue;
        }
        
        public IGP Clone()
        {
            // Every field is a double or an int, so the member-wise copy shares no state with the
            // original.
            var clone = (GPGrid_OSGBLatLon)this.MemberwiseClone();
            return clone;
        }

        public Boolean Equals(double x, double y, double height)
        {
            // The comparison is exact, with no tolerance. The arguments are taken as latitude,
            // longitude and height, the order that Equals(IGP) passes.
            if (latitude != x) return false;
            if (longitude != y) return false;
            if (this.height != height)  return false;

            return true;
        }

        public Boolean Equals(IGP gp)
        {
            // The other point compares its own fields with this point's latitude, longitude and
            // height, so the result depends on how gp's type maps those three numbers.
            return gp.Equals(latitude, longitude, height);
        }

        public GPDatum Datum()
        {
            return GPDatum.OSGBLatLon;
        }

        /// <summary>
        /// Prints the raw decimal degrees in the current culture's number format: 1 gives short
        /// labels, 2 gives full labels, and any other value gives no labels.
        /// </summary>
        public string ToString(int displayFormat)
        {
            string aStr;
            switch (displayFormat)
            {
                case 1:
                    aStr = "Lat: " + latitude.ToString() + "  Lon: " + longitude.ToString();
                    break;
                case 2:
                    aStr = "Latitude: " + latitude.ToString() + "  Longitude: " + longitude.ToString();
                    break;
                default:
                    aStr = latitude.ToString() + "  " + longitude.ToString();
                    break;
            }
            return aStr;
        }
    }
}
