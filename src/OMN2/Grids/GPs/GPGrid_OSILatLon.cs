/*
 * Holds an Irish lat/long point as latitude, longitude and height in decimal degrees, built from
 * decimal input, from degree-minute-second input or from a stored IGPElement. ToString writes each
 * axis as hemisphere, degrees, minutes and rounded whole seconds, while ToString(int) prints the
 * raw decimals. ConvertToGeneric sends Irish national grid, Irish grid reference and WGS84 targets
 * to GPConvert and reaches any other target through a temporary WGS84 point. Save and the two
 * stream methods carry the same three values, with the reader tied to the writer's order.
 */
using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GPGrid_OSILatLon : IPersistObject<IGPElement>, IGP
    {
        private const double PI = 3.141592653589793;
        private double height = 0;
        private double latitude = 0;
        private double longitude = 0;

        /// <summary>
        /// Written as the second int32 of each stream record, right after objTypeValue.
        /// </summary>
        private int ObjVersion = 100;

        //Implement Interface method
        public int objTypeValue { get; } = 106;
        
        public string GridType { get; }= "OSI Lat/Long";

        // Constructors
        public GPGrid_OSILatLon()
        {
            latitude = 0;
            longitude = 0;
            height = 0;
        }

        public GPGrid_OSILatLon(IGPElement igpElement)
        {
            int aObjType = igpElement.ObjType;
            latitude = igpElement.Latitude;
            longitude = igpElement.Longitude;
            height = igpElement.Height;
        }

        /// <summary>
        /// Only latitude and longitude are set, so height keeps its field initializer of 0.
        /// </summary>
        public GPGrid_OSILatLon(double latitudeValue, double longitudeValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
        }

        public GPGrid_OSILatLon(double latitudeValue, double longitudeValue, double heightValue)
        {
            latitude = latitudeValue;
            longitude = longitudeValue;
            height = heightValue;
        }

        /// <summary>
        /// Minutes and seconds are added to the degrees as (min * 60 + sec) / 3600, so 53, 20, 24
        /// gives 53 + 1224 / 3600 = 53.34.
        /// </summary>
        public GPGrid_OSILatLon(double latDegree, double latMin, double latSec,
                        double longDegree, double longMin, double longSec)
        {
            // Minutes and seconds move away from zero, so -6° 30' gives -6.5.
            latitude = double.IsNegative(latDegree) ? latDegree - (latMin * 60 + latSec) / 3600 : latDegree + (latMin * 60 + latSec) / 3600;
            longitude = double.IsNegative(longDegree) ? longDegree - (longMin * 60 + longSec) / 3600 : longDegree + (longMin * 60 + longSec) / 3600;
        }

        /// <summary>
        /// The sign test uses double.IsNegative, so a degree value of -0 counts as negative and -0,
        /// 30, 0 gives -0.5. Height is taken as given.
        /// </summary>
        public GPGrid_OSILatLon(double latDegree, double latMin, double latSec,
            double longDegree, double longMin, double longSec, double heightValue)
        {
            latitude = double.IsNegative(latDegree) ? latDegree - (latMin * 60 + latSec) / 3600 : latDegree + (latMin * 60 + latSec) / 3600;
            longitude = double.IsNegative(longDegree) ? longDegree - (longMin * 60 + longSec) / 3600 : longDegree + (longMin * 60 + longSec) / 3600;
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
        /// The x axis maps to longitude and the y axis to latitude.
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
        /// For example, 53.34 and -6.26 give N 53°20'24" W 6°15'36"; minutes and seconds are not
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
            // Zero counts as north. A negative value is mirrored so the integer casts below
            // truncate a positive number.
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
            // Seconds are rounded to whole numbers, with halves going to even. A result of 60
            // carries into minutes, and 60 minutes into degrees, so 6.99999 prints as 7°0'0".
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

            string aLat = aNS + " " + Deg.ToString() + DEGREE +
                                  Min.ToString() + MINUTES + fSec.ToString() + SECONDS;
            
            // longitude
            value = longitude;
            // The longitude pass repeats the latitude steps, with E for zero or positive values
            // and W for negatives.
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
        /// The three listed targets are converted directly; any other target is reached through
        /// WGS84.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP targetPoint)
        {
            if (targetPoint is GPGrid_OSINatGrid)
            {
                // The ref handed to GPConvert is a local variable, so in these three branches the
                // caller sees the result through the return value rather than through targetPoint.
                GPGrid_OSINatGrid aTargetPoint = (GPGrid_OSINatGrid)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_OSI)
            {
                GPGrid_OSI aTargetPoint = (GPGrid_OSI)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }
            else if (targetPoint is GPGrid_WGS84)
            {
                GPGrid_WGS84 aTargetPoint = (GPGrid_WGS84)targetPoint;
                GPConvert.ConvertToSpecific(this, ref aTargetPoint);  // Convert to the actual type
                return aTargetPoint;
            }

            // This point is first converted into a fresh WGS84 point, whose ConvertToGeneric then
            // receives the caller's ref and produces the returned point.
            GPGrid_WGS84 temp = new GPGrid_WGS84();
            GPConvert.ConvertToSpecific(this, ref temp);
            return temp.ConvertToGeneric(ref targetPoint);
        }

        // Implement the Interface method
        public enGridType iGridType
        {
            get
            {
                return enGridType.OSILatLon;
            }
        }

        /// <summary>
        /// Fills ObjType, Latitude, Longitude and Height, the fields the IGPElement constructor
        /// reads back.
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
        /// The layout is int32 type, int32 version, then latitude, longitude and height as doubles.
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
            // The header ints are consumed so the doubles line up with CustomSaveToStream's order.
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
            // All fields are doubles or ints, so the member-wise copy shares no state with the
            // original.
            var clone = (GPGrid_OSILatLon)this.MemberwiseClone();
            return clone;
        }

        public Boolean Equals(double x, double y, double height)
        {
            // The comparison is exact; the arguments are treated as latitude, longitude and
            // height.
            if (latitude != x) return false;
            if (longitude != y) return false;
            if (this.height != height)  return false;

            return true;
        }

        public Boolean Equals(IGP gp)
        {
            return gp.Equals(latitude, longitude, height);
        }

        public GPDatum Datum()
        {
            return GPDatum.OSILatLon;
        }

        /// <summary>
        /// Raw decimal degrees in the current culture: 1 gives short labels, 2 gives full labels,
        /// and any other value gives none.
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
