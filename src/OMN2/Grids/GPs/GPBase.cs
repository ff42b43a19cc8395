using System;
using System.Globalization;
using System.IO;

namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Shared storage for x, y and height; the meaning and units depend on the concrete grid.
    /// </summary>
    [Serializable]
    public abstract class GPBase : IGP, IPersistObject<IGPElement>
    {
        protected double height;
        protected double x;
        protected double y;
        public abstract int ObjType { get; }
        public virtual int ObjVersion { get { return 100; } }
        public int objTypeValue { get { return this.ObjType; } }
        public abstract string GridType { get; }
        public abstract enGridType iGridType { get; }

        public abstract GPDatum Datum();
        public abstract bool Equals(IGP gp);
        public abstract  bool Equals(double x, double y, double height);
        
        
        public abstract IGP ConvertToGeneric(ref IGP sourcePoint);
        

        public double heightValue
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public double xValue
        {
            get { return this.x; }
            set { this.x = value; }
        }

        public double yValue
        {
            get { return this.y; }
            set { this.y = value; }
        }

        /// <summary>
        /// Always returns an empty string here; the GP wrapper calls the point's own Easting and
        /// Northing.
        /// </summary>
        public string Easting(bool aConvert = true)
        {
            return "";
        }

        public string Northing(bool aConvert = true)
        {
            return "";
        }

        /// <summary>
        /// A shallow copy; it is enough because every field is a value type.
        /// </summary>
        public IGP Clone()
        {
            return (IGP)(this.MemberwiseClone());
        }

        public abstract IGPElement Save();
        public abstract void CustomSaveToStream(BinaryWriter aWriter);
        public abstract void CustomLoadFromStream(BinaryReader aReader);
        public abstract string ToStringUnit();

        /// <summary>
        /// The easting and northing as a grid reference of aPrecision digits, at the resolution
        /// the British grid gives for the same precision (12 is 1 m, 10 is 10 m, 8 is 100 m):
        /// each is truncated to whole units, padded to seven digits and keeps its first
        /// (aPrecision + 2) / 2 digits, and a northing of more than seven digits keeps its extra
        /// leading digits. A UTM point starts with its zone and N or S. "Error!" when the
        /// precision asks for more digits than there are.
        /// </summary>
        public virtual string ToString(int aPrecision, bool aSpaces = true)
        {
            string east = Math.Truncate(x).ToString(CultureInfo.InvariantCulture).PadLeft(7, '0');
            string north = Math.Truncate(y).ToString(CultureInfo.InvariantCulture).PadLeft(7, '0');
            int digits = (aPrecision + 2) / 2;
            if (digits < 0 || digits > 7)
                return "Error!";

            string reference = east.Substring(0, digits) + (aSpaces ? " " : "") +
                               north.Substring(0, digits + north.Length - 7);
            // The zone and hemisphere are part of a UTM reference; without them it names no place.
            if (this is GPGrid_UTM utm)
                reference = utm.Zone.ToString(CultureInfo.InvariantCulture) + " " + (utm.IsNorth ? "N" : "S") + " " + reference;
            return reference;
        }

        protected void CopyTo(ref GPBase gp)
        {
        }

    }
}
