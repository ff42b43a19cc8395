/*
 * Holds rectangles as pairs of corner points and moves them to and from a binary record. Each
 * constructor except the parameterless one reads a record at once. Every load path ends in the
 * BinaryReader overload, which clears the list and keeps only the corners; observation points,
 * angles, distances and the other fields are read just to advance the stream. Saving writes a
 * header, then either a single-rectangle layout or a counted list of rectangle records.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GBB
    {
        /// <summary>
        /// Type 3 and version 101 open every saved record; because 101 is over 100, the loader also
        /// expects a datum int after them.
        /// </summary>
        const int ObjType = 0x03;
        int ObjVersion = 101;
        /// <summary>
        /// The loader stores the north-west corner as Item1 and the south-east corner as Item2.
        /// </summary>
        public List<Tuple<GP,GP>> GPRects = new List<Tuple<GP, GP>>();
   
        public GBB()
        {
        }

        public GBB(string aFileName)
        {
            LoadFromFile(aFileName);
        }

        public GBB(Stream aStream)
		{
			LoadFromStream (aStream);
		}

        public GBB(byte[] bytes)
        {
            // The MemoryStream wraps the array without copying it and is not disposed.
            var stream = new MemoryStream(bytes);
            LoadFromStream(stream);
        }

        public void LoadFromFile(string filename)
        {
            using (var fileStream = File.OpenRead(filename))
            {
                var aReader = new BinaryReader(fileStream);
                LoadFromStream(aReader);
            }

        }

        public void LoadFromStream(Stream stream)
        {
			var aReader = new BinaryReader(stream);
			LoadFromStream(aReader);
        }
			
		public void LoadFromStream(BinaryReader aReader)
		{
			int aObjType = aReader.ReadInt32();
			int aObjVersion = aReader.ReadInt32();
			// Records of version 100 or less have no datum int; the value read here is not kept.
			if (aObjVersion > 100)
			{
				int aDatum = aReader.ReadInt32();
			}
			int aNumRectangles = aReader.ReadInt32();
			GPRects.Clear();

			// A count of exactly 1 selects the single layout; any other value is followed by a
			// second int holding the real number of rectangle records.
			if (aNumRectangles == 1)
			{
				GP aNWCorner = new GP(aReader);
				GP aSECorner = new GP(aReader);
				GPRects.Add(new Tuple<GP, GP>(aNWCorner, aSECorner));
				GP aObservationPoint = new GP(aReader);
				float aAzimuth = aReader.ReadSingle();
				float aFOV = aReader.ReadSingle();
				float aCenterDistance = aReader.ReadSingle();
				float aCenterHeight = aReader.ReadSingle();
				int aAdjacentSGB = aReader.ReadInt32();
			}
			else
			{
				int nRect = aReader.ReadInt32();
				for (int count = 0; count < nRect; count++)
				{
					int aRectType = aReader.ReadInt32();
					int aRectVersion = aReader.ReadInt32();
					// Tests the outer record's version, not the rectangle's own version.
					if (aObjVersion > 100)
					{
						int aDatum = aReader.ReadInt32();
					}
					int aRectContainingSGB = aReader.ReadInt32();
					GP aNWCorner = new GP(aReader);
					GP aSECorner = new GP(aReader);
					GPRects.Add(new Tuple<GP, GP>(aNWCorner, aSECorner));
					GP aObservationPoint = new GP(aReader);
					float aAzimuth = aReader.ReadSingle();
					float aFOV = aReader.ReadSingle();
					float aCenterDistance = aReader.ReadSingle();
					float aCenterHeight = aReader.ReadSingle();
					int aAdjacentSGB = aReader.ReadInt32();
				}
			}
		}

	  
        public void SaveToFile(string filename)
        {

            using (var fileStream = File.Open(filename, FileMode.Create, FileAccess.Write))  
            {
                var aWriter = new BinaryWriter(fileStream);
                SaveToStream(aWriter);
            }
        }

        
        /// <summary>
        /// GPRects must not be empty: First() throws InvalidOperationException once the type and
        /// version are already written.
        /// </summary>
        public void SaveToStream(BinaryWriter aWriter)
        {
			aWriter.Write (ObjType);
			aWriter.Write (ObjVersion);
			aWriter.Write ((int)GPRects.First().Item1.Datum()); // no SP for GBBs
			if (GPRects.Count == 1)
			{
				// The slots the loader reads as observation point and the four floats get the
				// second corner again, then x1, x2, y1 and y2.
				aWriter.Write((int)1);
                GPRects.First().Item1.CustomSaveToStream(aWriter);
                GPRects.First().Item2.CustomSaveToStream(aWriter);
                GPRects.First().Item2.CustomSaveToStream(aWriter);// obseration point
                aWriter.Write((float)GPRects.First().Item1.xValue);
                aWriter.Write((float)GPRects.First().Item2.xValue);
                aWriter.Write((float)GPRects.First().Item1.yValue);
                aWriter.Write((float)GPRects.First().Item2.yValue);
                aWriter.Write((int)1);
            }
			else
			{
				aWriter.Write((int)2);
				aWriter.Write(GPRects.Count());
				foreach (var rect in GPRects)
				{
					aWriter.Write((int)3);
					aWriter.Write(ObjVersion);
					// Every rectangle record takes the first rectangle's datum, and its closing
					// int is the rectangle count.
					aWriter.Write((int)GPRects.First().Item1.Datum()); // no SP for GBBs
					aWriter.Write((int)1);
                    rect.Item1.CustomSaveToStream(aWriter);
                    rect.Item2.CustomSaveToStream(aWriter);
                    rect.Item2.CustomSaveToStream(aWriter);// obseration point
                    aWriter.Write((float)rect.Item1.xValue);
                    aWriter.Write((float)rect.Item2.xValue);
                    aWriter.Write((float)rect.Item1.yValue);
                    aWriter.Write((float)rect.Item2.yValue);
                    aWriter.Write(GPRects.Count());
                }
			}


		}
	}
}
