using System;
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

        protected void CopyTo(ref GPBase gp)
        {
        }

    }
}
