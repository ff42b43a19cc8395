/*
 * Holds a zoom level and a two-dimensional table of 64-bit offsets, and saves or loads them in one
 * binary layout: a float zoom, two Int32 dimensions, then every value with the first index
 * outermost.
 */
using System;
using System.IO;

namespace OMN3Core.Maps
{
    public class GBO
    {
        public long[,] offsets;
        public float zoom;

        public GBO(float zoom, int xMax, int yMax)
        {
            this.zoom = zoom;
            this.offsets = new long[xMax, yMax];
        }

        public GBO()
        {

        }

        /// <summary>
        /// Throws if the table was never created, as after the parameterless constructor without
        /// Load. A 2 by 3 table takes 4 + 4 + 4 + 6 × 8 = 60 bytes.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            if (this.offsets == null)
            {
                throw new System.Exception();
            }
            w.Write(this.zoom);
            w.Write(this.offsets.GetLength(0));
            w.Write(this.offsets.GetLength(1));
            for (int i = 0; i < this.offsets.GetLength(0); i++)
            {
                for (int j = 0; j < this.offsets.GetLength(1); j++)
                {
                    w.Write(this.offsets[i, j]);
                }
            }
        }

        /// <summary>
        /// Replaces any existing table with one sized from the stream, so it must read data written
        /// by Save.
        /// </summary>
        public void Load(BinaryReader r)
        {
            this.zoom = r.ReadSingle();

            int x = r.ReadInt32();
            int y = r.ReadInt32();
            this.offsets = new long[x, y];
            for (int i = 0; i < this.offsets.GetLength(0); i++)
            {
                for (int j = 0; j < this.offsets.GetLength(1); j++)
                {
                    this.offsets[i, j] = r.ReadInt64();
                }
            }
        }
    }
}
