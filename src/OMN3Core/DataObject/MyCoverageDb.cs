/*
 * Packs a user's coverage record into compressed bytes and reads it back. Save writes the user id,
 * the full-coverage flag and the coverage bytes with a BinaryWriter, then compresses them through
 * InflateDeflate. Load decompresses, reads the same fields in the same order and rejects the
 * record when its user id differs from StaticSettings.UserId. MyCoverageDb is the stored row that
 * carries these bytes under the JSON name "id".
 */
using System;
using System.IO;
using Newtonsoft.Json;
using omn3Functions.Shared.Suppot.Utils;
using OMN3.macOS.Map;
using OMN3.Util;

namespace OMN3Core.DataObject
{
    public class MyCoverageBytes
    {
        public int UserId { get; set; }
        public bool FullCoverage { get; set; }
        public Coverage Coverage { get; set; }

        /// <summary>
        /// Every failure is caught and discarded, so callers get null and must check for it. This
        /// covers failed decompression, truncated data and the user id mismatch, which is logged
        /// through LoggingHelper before the empty catch absorbs it.
        /// </summary>
        public static MyCoverageBytes Load(byte[] aBytes)
        {
            try
            {
                byte[] bytes = InflateDeflate.CompressedBytesTobytes(aBytes);
                MyCoverageBytes myCoverageBytes = Desserialize(bytes);
                if (StaticSettings.UserId != myCoverageBytes.UserId)
                {
                    throw LoggingHelper.LogException(null, "Corrupt database: Failed UserId check");
                }

                return myCoverageBytes;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public byte[] Save()
        {
            byte[] bytes = Serialize();
            byte[] aBytes = InflateDeflate.BytesToCompressedBytes(bytes);

            return aBytes;
        }

        private byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(UserId);
                    bw.Write(FullCoverage);
                    // Writing a byte array adds no length prefix, and a null Coverage writes
                    // nothing, so a reader must take the coverage as everything after the header.
                    bw.Write(Coverage?.ToBytes() ?? new byte[0]);
                }

                return ms.ToArray();
            }
        }

        private static MyCoverageBytes Desserialize(byte[] data)
        {
            var obj = new MyCoverageBytes();

            using (var ms = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(ms))
                {
                    obj.UserId = reader.ReadInt32();
                    obj.FullCoverage = reader.ReadBoolean();

                    // The header is a 4-byte Int32 plus a 1-byte Boolean, so the coverage is
                    // whatever remains: a 105-byte buffer leaves 100 bytes. A remaining length of
                    // zero gives a null Coverage, matching a Save that had no coverage.
                    var length = ms.Length - 4 - 1;
                    var encMapCoverage = reader.ReadBytes((int)length);

                    obj.Coverage = length > 0 ? Coverage.FromBytes(encMapCoverage) : null;
                }
            }

            return obj;
        }
    }

    public class MyCoverageDb
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        public byte[] MyCoverageBytes { get; set; }
    }
}
