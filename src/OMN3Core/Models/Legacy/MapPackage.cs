/*
 * Reads and writes a map package made of a checksum area, a BinaryFormatter-serialized header, a
 * deflated serialized grid of tile indices, and then tile records appended one after another.
 * Readers consume the checksum and then the header, whose size fields tell LoadIndices how large
 * the index block is. The indices then drive LoadTiles, which seeks to each non-empty cell's
 * offset. WriteheaderAndIndices fills in the header's size fields before serializing it.
 * AddToPackage appends a record and returns its start, which is the offset LoadTile later seeks
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.Serialization.Formatters;
using OMN3Core.Models.Legacy;
using VeldeLia;
using OMN2.Utils.Zlib;
using Index = VeldeLia.Index;

namespace OMN3Core.Models.Legacy
{
    public static class MapPackage
    {
        /// <summary>
        /// Every tile record holds exactly this many chars for its name: longer names are cut to it
        /// and shorter ones are padded with '\0'.
        /// </summary>
        public const int MaxFileNameSize = 256;

        public static MapPackageHeader LoadHeader(Stream stream)
        {
            IFormatter binReader = BinarySerializerHelper.GetFormatterIgnoreAssembly();            
            return (MapPackageHeader)binReader.Deserialize(stream);
        }

        public static Indices LoadIndices(MapPackageHeader header, Stream stream)
        {
            BinaryReader binReader = new BinaryReader(stream);
            // The index block takes UncompressedIndicesSize bytes on disk, matching what
            // WriteheaderAndIndices writes, but only its first IndicesSize bytes are deflated
            // data; reading the whole block leaves the stream just past it.
            byte[] indicesbin = binReader.ReadBytes(header.UncompressedIndicesSize);
            byte[] indicesbin2 = new byte[header.UncompressedIndicesSize];
            
            Inflater inflator = new Inflater();
            inflator.SetInput(indicesbin, 0, header.IndicesSize);
            // The output buffer is sized to the uncompressed length recorded at write time, so it
            // can hold the whole serialized Indices.
            inflator.Inflate(indicesbin2);

            using (MemoryStream stream2 = new MemoryStream(indicesbin2))
            {
                stream2.Seek(0, SeekOrigin.Begin);                
                IFormatter formatter = BinarySerializerHelper.GetFormatterIgnoreAssembly();
                return (Indices)formatter.Deserialize(stream2);
            }
        }

        public static void WriteheaderAndIndices(Stream stream, MapPackageHeader header, Indices indices)
        {
            // The checksum area is reserved first so that the header follows it, which is where
            // reading expects it after ReadChecksum.
            Checksum.ReserveChecksum(stream);

            using (MemoryStream stream2 = new MemoryStream())
            {   
                // Compress tile index
                IFormatter formatter = BinarySerializerHelper.GetFormatterIgnoreAssembly();
                formatter.Serialize(stream2, indices);
                stream2.Seek(0, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(stream2);
                byte[] indicesbin = br.ReadBytes((int)stream2.Length);
                byte[] indicesbin2 = new byte[indicesbin.Length];
               
                // Both size fields must be set before the header is serialized below, because
                // LoadIndices takes them from the header.
                header.UncompressedIndicesSize = indicesbin.Length;
                Deflater deflator = new Deflater(1);
                deflator.SetInput(indicesbin);
                deflator.Finish();
                // Deflate returns the number of compressed bytes it wrote into indicesbin2.
                header.IndicesSize = deflator.Deflate(indicesbin2);

                // Write header
                formatter.Serialize(stream, header);

                // Write Index               
                BinaryWriter writer = new BinaryWriter(stream);
                // The whole buffer, zero-padded after the compressed bytes, is written so that the
                // block length equals UncompressedIndicesSize.
                writer.Write(indicesbin2, 0, header.UncompressedIndicesSize);
            }
        }

        /// <summary>
        /// Returns an enumeration of tiles in a map package.
        /// </summary>
        public static IEnumerable<MapTileInPackage> LoadTiles(Indices indices, Stream stream)
        {
            BinaryReader binReader = new BinaryReader(stream);
            // The method runs lazily, so nothing is read until enumeration, and each tile seeks
            // the stream. The stream must therefore stay open until enumeration ends. Cells are
            // visited with the second dimension innermost, starting from each dimension's own
            // lower bound.
            for (int dimx = indices.AllIndices.GetLowerBound(0); dimx <= indices.AllIndices.GetUpperBound(0); dimx++) 
            {
                for (int dimy = indices.AllIndices.GetLowerBound(1); dimy <= indices.AllIndices.GetUpperBound(1); dimy++)
                {
                    Index index = indices.AllIndices[dimx, dimy];

                    // An offset of -1 marks an empty cell, which yields nothing.
                    if (index.Offset != -1)
                    {
                        yield return LoadTile(stream, binReader, index);
                    }
                }
            }
        }

        /// <summary>
        /// Reads all tiles in a map package.
        /// </summary>
        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream)
        {
            PackageFormat format;
            return ReadAllTiles(packagestream,out format);
        }

        public static Indices ReadAllIndices(Stream packagestream)
        {
            // The checksum is read only to move the stream to the header; its value is not used
            // here.
            byte[] checksum = Checksum.ReadChecksum(packagestream);
            // Any exception while reading the header or the indices ends in a null return instead
            // of propagating.
            try
            {
                MapPackageHeader header = MapPackage.LoadHeader(packagestream);
                return MapPackage.LoadIndices(header, packagestream);
            }
            catch (Exception ex)
            {
                string x = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Reads all tiles in a map package.
        /// </summary>
        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream, out MapPackageHeader header, out Indices indices)
        {
            byte[] checksum=Checksum.ReadChecksum(packagestream);

            // Load header and indices
            header = MapPackage.LoadHeader(packagestream);
            // The header and indices are read eagerly, before this method returns; tiles are read
            // only when the result is enumerated.
            indices = MapPackage.LoadIndices(header, packagestream);

            return LoadTiles(indices, packagestream);
        }
        public static IEnumerable<MapTileInPackage> ReadAllTiles(Stream packagestream, out PackageFormat format)
        {
            MapPackageHeader header;
            Indices indices;
            var tiles = ReadAllTiles(packagestream, out header, out indices);
            // This works before any tile is read, because the header is already loaded by the call
            // above.
            format = header.Format;
            return tiles;
        }

        static MapTileInPackage LoadTile(Stream stream, BinaryReader binReader, Index index)
        {
            // Empty tile:
            if(index.Offset == -1)
                return null;

            MapTileInPackage tile = new MapTileInPackage();
            // Offsets are absolute positions from the start of the stream, as returned by
            // AddToPackage.
            stream.Seek(index.Offset, 0);
            // The record layout is an Int32 byte count, then MaxFileNameSize chars of name, then
            // that many bytes of content.
            int streamlength = binReader.ReadInt32();
            char[] chars = binReader.ReadChars(MaxFileNameSize);
            tile.Binary = binReader.ReadBytes(streamlength);
            // This strips the padding: for example, a 9-char name keeps its 9 chars and drops the
            // 247 '\0' pad chars.
            tile.FileName = new string(chars).Replace("\0", "");
            tile.Index = index;
            return tile;
        }

        /// <summary>
        /// Adds a file at the end of the file and returns the position where it was added.
        /// </summary>
        public static int AddToPackage(Stream package, Stream toAdd, string filename)
        {
            // The package length before anything is written is where the new record begins.
            int offset = (int)package.Length;

            // Seek to end of file
            package.Seek(0, SeekOrigin.End);

            BinaryWriter writer = new BinaryWriter(package);
            // write length
            writer.Write((int)toAdd.Length);
            // write char array
            char[] chars = new char[MaxFileNameSize];
            // Only up to MaxFileNameSize chars are copied; the remaining slots stay '\0', which
            // LoadTile removes.
            filename.CopyTo(0, chars, 0, Math.Min(filename.Length, MaxFileNameSize));
            
            writer.Write(chars);            

            // Write binary information
            using (BinaryReader reader = new BinaryReader(toAdd))
            {
                // Disposing the reader at the end of the using block also closes toAdd.
                byte[] toAddBytes = reader.ReadBytes((int)toAdd.Length);
                writer.Write(toAddBytes);
            }

            return offset;
        }

        public static class BinarySerializerHelper
        {
            public static IFormatter GetFormatterIgnoreAssembly()
            {
                return new BinaryFormatter
                {
                    Binder = new IgnoreAssemblyBinder()
                };
            }
        }
        public class IgnoreAssemblyBinder : SerializationBinder
        {
            /// <summary>
            /// Types are resolved by name alone, so the assembly name stored in the data is
            /// ignored, and any type outside the namespace of Index is rejected.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the package's own types (header, index and format) are read from a file.
                Type type = Type.GetType(typeName);
                if (type == null || type.Namespace != typeof(Index).Namespace)
                    throw new SerializationException("Not a map package type: " + typeName);
                return type;
            }
        }
    }
}
