/*
 * Base for planar coordinates. It keeps x, y and height as doubles, compares them exactly, and
 * reads and writes them as a record of type, version and three doubles.
 */
using System;
using System.IO;
using OMN2.Grids;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public abstract class GPBaseProjection : GPBase
    {
        public GPBaseProjection()
        {
        }

        /// <summary>
        /// Copies x, y and height from a stored element; a null element throws
        /// NullReferenceException.
        /// </summary>
        public GPBaseProjection(IGPElement igpElement)
        {
            x = igpElement.x;
            y = igpElement.y;
            height = igpElement.Height;
        }

        /// <summary>
        /// Exact double comparison with no tolerance, so 100.0 and 100.0000001 differ.
        /// </summary>
        public override bool Equals(double x, double y, double height)
        {
            if (this.x != x) return false;
            if (this.y != y) return false;
            if (this.height != height) return false;
            return true;
        }

        public override bool Equals(IGP gp)
        {
            return gp != null && Equals(gp.xValue, gp.yValue, gp.heightValue);
        }

        public override void CustomLoadFromStream(BinaryReader aReader)
        {
            // Type and version are read only to move past them; the caller has already fixed the
            // coordinate class.
            int aObjType = aReader.ReadInt32();
            int aObjVersion = aReader.ReadInt32();
            double aXcoordinate = aReader.ReadDouble();
            x = aXcoordinate;
            double aYcoordinate = aReader.ReadDouble();
            y = aYcoordinate;
            double aHeightcoordinate = aReader.ReadDouble();
            height = aHeightcoordinate;
        }

        public override IGPElement Save()
        {
            var obj = new IGPElement()
            {
                ObjType = this.ObjType,
                x = this.x,
                y = this.y,
                Height = this.height
        };
            return obj;
         
         }

        /// <summary>
        /// Writes type, version, x, y and height in the order CustomLoadFromStream reads them.
        /// </summary>
        public override void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(this.ObjType);
            aWriter.Write(this.ObjVersion);
            aWriter.Write(x);
            aWriter.Write(y);
            aWriter.Write(height);
        }
    }
}
