/*
 * Wraps one coordinate object of a chosen datum and forwards position, height, equality,
 * persistence and formatting to it. The coordinate is created from a datum (optionally with x and
 * y), read from a binary stream, rebuilt from a stored element, or copied from another coordinate.
 * Conversion swaps it for a coordinate of another datum through GPConvert. Display methods work on
 * a clone converted to the datum held in OMN3.Utils.StaticDataNew.CurrentDatum, so the point keeps
 * its own datum. A GP built by the parameterless constructor, or from a null element, has no
 * coordinate, and members that read the coordinate's values then throw NullReferenceException.
 */
using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GP : IGP, IPersistObject<IGPElement>
    {
        /// <summary>
        /// The one coordinate that every position and persistence call forwards to; conversion and
        /// loading replace it as a whole.
        /// </summary>
        IGP iGridPointCoordinate;

        int ObjVersion = 100;
        private const double MetrePerFoot = 0.3048;
        /// <summary>
        /// Written as the first int of every record that CustomSaveToStream produces.
        /// </summary>
        public int objTypeValue {get;} = 2;
        const string HeightFormat = "###,##0.##";


        /// <summary>
        /// Creates an empty coordinate for the datum. OSGBLatLon has no case here, so
        /// GP(GPDatum.OSGBLatLon) and ConvertTo(GPDatum.OSGBLatLon) throw.
        /// </summary>
        private void GPByDatum(GPDatum aDatum)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    iGridPointCoordinate = new GPGrid_NatGridUK();
                    break;
                case GPDatum.OSGB:
                    iGridPointCoordinate = new GPGrid_OSGB();
                    break;
                case GPDatum.OSI :
                    iGridPointCoordinate = new GPGrid_OSI();
                    break;
                case GPDatum.NatGridIreland:
                    iGridPointCoordinate = new GPGrid_OSINatGrid();
                    break;
                case GPDatum.Lambert93:
                    iGridPointCoordinate = new GPGrid_Lambert93();
                    break;
                case GPDatum.SpherMerc:
                    iGridPointCoordinate = new GPGrid_SpherMerc();
                    break;
                case GPDatum.WGS84:
                    iGridPointCoordinate = new GPGrid_WGS84();
                    break;
                case GPDatum.UTM:
                    iGridPointCoordinate = new GPGrid_UTM();
                    break;
                default:
                    var anException = new Exception("Error creating GP: invalid map datum");
                    throw anException;
            }
        }

        /// <summary>
        /// NatGridUK and NatGridIreland get x and y through their constructors, and the other
        /// datums through the xValue and yValue setters on an empty coordinate. OSI has no case
        /// here and throws.
        /// </summary>
        private void GPByDatumXY(GPDatum aDatum, double aXcoordinate, double aYcoordinate)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    GPGrid_NatGridUK g = new GPGrid_NatGridUK(aXcoordinate, aYcoordinate);
                    iGridPointCoordinate = g;
                    break;
                case GPDatum.NatGridIreland:
                    GPGrid_OSINatGrid h = new GPGrid_OSINatGrid(aXcoordinate, aYcoordinate);
                    iGridPointCoordinate = h;
                    break;
                case GPDatum.Lambert93:
                    GPGrid_Lambert93 gridPointLambert93 = new GPGrid_Lambert93();
                    gridPointLambert93.xValue = aXcoordinate;
                    gridPointLambert93.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointLambert93;
                    break;
                case GPDatum.WGS84:
                    GPGrid_WGS84 gridPointWGS84 = new GPGrid_WGS84();
                    gridPointWGS84.xValue = aXcoordinate;
                    gridPointWGS84.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointWGS84;
                    break;
                case GPDatum.UTM:
                    GPGrid_UTM gridPointUTM = new GPGrid_UTM();
                    gridPointUTM.xValue = aXcoordinate;
                    gridPointUTM.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointUTM;
                    break;
                case GPDatum.SpherMerc:
                    GPGrid_SpherMerc gridPointSpherMerc = new GPGrid_SpherMerc();
                    gridPointSpherMerc.xValue = aXcoordinate;
                    gridPointSpherMerc.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointSpherMerc;
                    break;
                case GPDatum.OSGBLatLon:
                    GPGrid_OSGBLatLon gridPointOSGBLatLon = new GPGrid_OSGBLatLon();
                    gridPointOSGBLatLon.xValue = aXcoordinate;
                    gridPointOSGBLatLon.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointOSGBLatLon;
                    break;
                case GPDatum.OSGB:
                    GPGrid_OSGB gridPointOSGB = new GPGrid_OSGB();
                    gridPointOSGB.xValue = aXcoordinate;
                    gridPointOSGB.yValue = aYcoordinate;
                    iGridPointCoordinate = gridPointOSGB;
                    break;
                default:
                    var anException = new Exception("Error creating GP: invalid map datum");
                    throw anException;
            }
        }

        /// <summary>
        /// Works like GPByDatumXY but also sets the height; OSGB, OSGBLatLon and OSI fall to the
        /// default and throw.
        /// </summary>
        private void GPByDatumXYHeight(GPDatum aDatum, double aXcoordinate, double aYcoordinate, double aHeightcoordinate)
        {
            switch (aDatum)
            {
                case GPDatum.NatGridUK:
                    GPGrid_NatGridUK g = new GPGrid_NatGridUK(aXcoordinate, aYcoordinate, aHeightcoordinate);
                    iGridPointCoordinate = g;
                    break;
                case GPDatum.NatGridIreland:
                    GPGrid_OSINatGrid h = new GPGrid_OSINatGrid(aXcoordinate, aYcoordinate, aHeightcoordinate);
                    iGridPointCoordinate = h;
                    break;
                case GPDatum.Lambert93:
                    GPGrid_Lambert93 gridPointLambert93 = new GPGrid_Lambert93();
                    gridPointLambert93.xValue = aXcoordinate;
                    gridPointLambert93.yValue = aYcoordinate;
                    gridPointLambert93.heightValue = aHeightcoordinate;
                    iGridPointCoordinate = gridPointLambert93;
                    break;
                case GPDatum.UTM:
                    GPGrid_UTM gridPointUTM = new GPGrid_UTM();
                    gridPointUTM.xValue = aXcoordinate;
                    gridPointUTM.yValue = aYcoordinate;
                    gridPointUTM.heightValue = aHeightcoordinate;
                    iGridPointCoordinate = gridPointUTM;
                    break;
                case GPDatum.SpherMerc:
                    GPGrid_SpherMerc gridPointSpherMerc = new GPGrid_SpherMerc();
                    gridPointSpherMerc.xValue = aXcoordinate;
                    gridPointSpherMerc.yValue = aYcoordinate;
                    gridPointSpherMerc.heightValue = aHeightcoordinate;
                    iGridPointCoordinate = gridPointSpherMerc;
                    break;
                case GPDatum.WGS84:
                    GPGrid_WGS84 gridPointWGS84 = new GPGrid_WGS84();
                    gridPointWGS84.xValue = aXcoordinate;
                    gridPointWGS84.yValue = aYcoordinate;
                    gridPointWGS84.heightValue = aHeightcoordinate;
                    iGridPointCoordinate = gridPointWGS84;
                    break;
                
                default:
                    var anException = new Exception("Error creating GP: invalid map datum");
                    throw anException;
            }
        }

        /// <summary>
        /// The blank point only supplies a coordinate of the target datum for GPConvert to take as
        /// its target.
        /// </summary>
        public void ConvertTo(GPDatum aDatum)
        {
            var blankGP = new GP(aDatum);
            ConvertTo(blankGP);
        }

        /// <summary>
        /// GPConvert gets the target's coordinate by ref and this point's coordinate as the source;
        /// whatever the ref holds afterwards becomes this point's coordinate. If GPConvert leaves
        /// the reference unchanged, this GP and ConversionTargetPoint share one coordinate object,
        /// so a later change to one shows in the other.
        /// </summary>
        public void ConvertTo(GP ConversionTargetPoint)
        {
            IGP sourcePoint = coordinatePoint;
            IGP tempTargetPoint = ConversionTargetPoint.coordinatePoint;
            GPConvert.ConvertTo(ref tempTargetPoint, sourcePoint);
            coordinatePoint = tempTargetPoint;
        }

        /// <summary>
        /// Returns null instead of throwing when there is no coordinate.
        /// </summary>
        public IGP ConvertToGeneric(ref IGP target)
        {
            if (iGridPointCoordinate != null)
                return iGridPointCoordinate.ConvertToGeneric(ref target);
            return null;
        }

        /// <summary>
        /// True only for NatGridIreland, NatGridUK and Lambert93; Datum() can run up to three times
        /// here.
        /// </summary>
        public bool IsSquareGrid => Datum() == GPDatum.NatGridIreland || Datum() == GPDatum.NatGridUK || Datum() == GPDatum.Lambert93;

        public string GridType
        {
            get
            {
                // A GP without a coordinate reports "OS Lat/Long" here instead of throwing.
                if (iGridPointCoordinate != null)
                    return iGridPointCoordinate.GridType;
                return "OS Lat/Long";
            }
        }
        
        public enGridType iGridType
        {
            get { return iGridPointCoordinate.iGridType; }
        }

        public double heightValue
        {
            get { return iGridPointCoordinate.heightValue; }
            set { iGridPointCoordinate.heightValue = value; }
        }

        public double xValue
        {
            get { return iGridPointCoordinate.xValue; }
            set { iGridPointCoordinate.xValue = value; }
        }

        public double yValue
        {
            get { return iGridPointCoordinate.yValue; }
            set { iGridPointCoordinate.yValue = value; }
        }

        public IGP coordinatePoint
        {
            get { return this.iGridPointCoordinate; }
            set { this.iGridPointCoordinate = value; }
        }

        /// <summary>
        /// The record holds this GP's type (2), its version, the coordinate's type, then the
        /// coordinate's own record. For a coordinate derived from GPBaseProjection that record is
        /// type, version, x, y and height, so the whole GP takes five ints and three doubles, 44
        /// bytes.
        /// </summary>
        public void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(this.objTypeValue);
            aWriter.Write(ObjVersion);
            aWriter.Write(this.iGridPointCoordinate.objTypeValue);
            this.iGridPointCoordinate.CustomSaveToStream(aWriter);
        }
        
        public IGPElement Save()
        {
            return this.iGridPointCoordinate.Save();
        }

        /// <summary>
        /// Reads the layout that CustomSaveToStream writes. The GP type and version are read only
        /// to move past them; the grid type picks which coordinate class reads the rest.
        /// </summary>
        public void CustomLoadFromStream(BinaryReader aReader)
        {
            int aObjType = aReader.ReadInt32();
            int aObjVersion = aReader.ReadInt32();
            int GridType = aReader.ReadInt32();
            // If the grid type matches no case, this empty NatGridUK coordinate is kept and
            // nothing more is read from the stream.
            IGP newGridPoint = new GPGrid_NatGridUK();
            switch (GridType)
            {
                case (int)ObjType.gpNatGridUK :
                    newGridPoint = new GPGrid_NatGridUK();
                    newGridPoint.CustomLoadFromStream (aReader);
                    break;
                case (int)ObjType.gpOSGB :
                    newGridPoint = new GPGrid_OSGB();
                    newGridPoint.CustomLoadFromStream (aReader);
                    break;
                case (int)ObjType.gpOSGBLatLon :
                    newGridPoint = new GPGrid_OSGBLatLon();
                    newGridPoint.CustomLoadFromStream (aReader);
                    break;
                case (int)ObjType.gpWGS84 :
                    newGridPoint = new GPGrid_WGS84();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpOSI:
                    newGridPoint = new GPGrid_OSI();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpOSILatLon:
                    newGridPoint = new GPGrid_OSILatLon();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpOSINatGrid:
                    newGridPoint = new GPGrid_OSINatGrid();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpLambert93:
                    newGridPoint = new GPGrid_Lambert93();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpUTM:
                    newGridPoint = new GPGrid_UTM();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                // gpOSINatGridIFF loads into the same class as gpOSINatGrid, so a later save
                // writes whatever type that class reports.
                case (int) ObjType.gpOSINatGridIFF:
                    newGridPoint = new GPGrid_OSINatGrid();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
                case (int) ObjType.gpSpherMerc:
                    newGridPoint = new GPGrid_SpherMerc();
                    newGridPoint.CustomLoadFromStream(aReader);
                    break;
            }
            iGridPointCoordinate = newGridPoint;
        }


        public string ToString(int aPrecision, bool aSpaces = true)
        {
            // The clone is converted, so this point stays in its own datum; the coordinate's
            // ToString handles precision and spacing.
            GP toConvert = (GP)this.Clone();
            toConvert.ConvertTo(OMN3.Utils.StaticDataNew.CurrentDatum);
            return toConvert.iGridPointCoordinate.ToString(aPrecision, aSpaces);
        }

        public string Easting(bool aConvert = true)
        {
            GP toConvert = (GP)this.Clone();
            // With aConvert false the clone keeps this point's datum, and the copy changes
            // nothing.
            if (aConvert) toConvert.ConvertTo(OMN3.Utils.StaticDataNew.CurrentDatum);
            return toConvert.iGridPointCoordinate.Easting();
        }

        public string Northing(bool aConvert = true)
        {
            GP toConvert = (GP)this.Clone();
            if (aConvert) toConvert.ConvertTo(OMN3.Utils.StaticDataNew.CurrentDatum);
            return toConvert.iGridPointCoordinate.Northing();

        }

        
        public string ToStringNoConversion()
        {
            var tmp = (GP)this.Clone();
            return tmp.iGridPointCoordinate.ToString();
        }
        
        public string ToStringUnit()
        {
            string s = iGridPointCoordinate.ToStringUnit();
            return s;
        }


        /// <summary>
        /// The coordinate is cloned here and again in the GP(IGP) constructor, so the new GP never
        /// shares a coordinate with this one; GPBase.Clone makes each copy with MemberwiseClone.
        /// </summary>
        public IGP Clone()
        {
            GP NewGP = new GP(this.coordinatePoint.Clone());
            return NewGP;
        }
	
        /// <summary>
        /// Two nulls or the same reference count as equal, and exactly one null does not. Otherwise
        /// a's coordinate makes the comparison, with b passed as the argument.
        /// </summary>
        public static  bool operator==(GP a, GP b)
        {
            if (((object)(a) == null) && ((object)(b) != null))
            {
                return false;
            }
            else if (((object)(a) != null) && ((object)(b) == null))
            {
                return false;
            }
            else if (((object)(a) == null) && ((object)(b) == null))
            {
                return true;
            }
            else if ((object)(a) == (object)(b))
            {
                return true;
            }
            else
            {
                return a.iGridPointCoordinate.Equals(b);
            }
       }
		
        public static  bool operator!=(GP a, GP b)
        {
                return !(a == b);
        }

        public bool Equals(double x, double y, double height)
        {
            return this.iGridPointCoordinate.Equals(x, y, height);
        }

        public bool Equals(IGP gp)
        {
            return this.iGridPointCoordinate.Equals(gp);
        }

        public GPDatum Datum()
        {
            return this.iGridPointCoordinate.Datum();
        }

        public GP()
        {
        }

        public GP(BinaryReader aReader)
        {
            CustomLoadFromStream(aReader);
        }


        /// <summary>
        /// Clones the given coordinate so the caller's object is not shared with this GP.
        /// </summary>
        public GP(IGP coordinatePoint)
        {
            this.iGridPointCoordinate = coordinatePoint.Clone();
        }

        /// <summary>
        /// A null element leaves the GP without a coordinate. An ObjType matching no case gives an
        /// empty NatGridUK coordinate.
        /// </summary>
        public GP(IGPElement igpElement)
        {
            if (igpElement == null)
            {
                return;
            }
            IGP x = new GPGrid_NatGridUK();
            switch (igpElement.ObjType)
            {
                case (int)ObjType.gpNatGridUK:
                    x = new GPGrid_NatGridUK(igpElement);
                    break;
                case (int)ObjType.gpOSGB:
                    x = new GPGrid_OSGB(igpElement);
                    break;
                    
                case (int) ObjType.gpOSGBLatLon:
                    x = new GPGrid_OSGBLatLon(igpElement);
                    break;
                 case (int) ObjType.gpWGS84:
                     x = new GPGrid_WGS84(igpElement);
                     break;
                 case (int) ObjType.gpOSI:
                     x = new GPGrid_OSI(igpElement);
                     break;
                 case (int) ObjType.gpOSILatLon:
                     x = new GPGrid_OSILatLon(igpElement);
                     break;
                 case (int) ObjType.gpOSINatGrid:
                     x = new GPGrid_OSINatGrid(igpElement);
                     break;
                 case (int) ObjType.gpLambert93:
                     x = new GPGrid_Lambert93(igpElement);
                     break;
                 case (int) ObjType.gpUTM:
                     x = new GPGrid_UTM(igpElement);
                     break;
                 case (int) ObjType.gpOSINatGridIFF:
                     x = new GPGrid_OSINatGrid(igpElement);
                     break;
                 case (int) ObjType.gpSpherMerc:
                     x = new GPGrid_SpherMerc(igpElement);
                     break;
            }
            this.iGridPointCoordinate = x;
        }
        
        public GP(GPDatum aDatum)
        {
            GPByDatum(aDatum);
        }
		
        public GP(GPDatum aDatum, double aXcoordinate, double aYcoordinate)
        {
            GPByDatumXY(aDatum, aXcoordinate, aYcoordinate);
        }

    }
}
