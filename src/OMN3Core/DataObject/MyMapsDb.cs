/*
 * Performs the same compressed round trip for a user's maps record, which holds only a user id and
 * an expiry time. Load returns null on any failure, including a user id that does not match
 * StaticSettings.UserId. Also defines two stored row types: MyMapsDb carries a map's identity,
 * product, permission, expiry and packed MyMapsBytes, and OMN3MapType describes a map type's
 * scale, datum, level-of-detail range, resolution and coverage bytes.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System.IO;
using omn3Functions.Shared.Suppot.Utils;
using OMN2.Grids.GPs;
using OMN3.Util;
using OMN3.Map;
using OMN3.macOS.Map;

namespace OMN3Core.DataObject
{
    public class MyMapsBytes
    {
        public int UserId { get; set; }
        public DateTime Expires { get; set; }

        /// <summary>
        /// Exceptions inside are caught and discarded: a user id mismatch is logged and then yields
        /// null, just as corrupt or undecompressable data does.
        /// </summary>
        public static MyMapsBytes Load(byte[] aBytes)
        {
            try
            {
                byte[] bytes = InflateDeflate.CompressedBytesTobytes(aBytes);
                MyMapsBytes myMapsBytes = Desserialize(bytes);
                if (StaticSettings.UserId != myMapsBytes.UserId)
                {
                    throw LoggingHelper.LogException(null, "Corrupt database: Failed UserId check");
                }

                return myMapsBytes;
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
                    // Only the tick count is written, and the DateTime kind is lost, so a loaded
                    // Expires comes back with Kind Unspecified. The payload is 12 bytes: 4 for the
                    // user id and 8 for the ticks.
                    bw.Write(Expires.Ticks);
                }

                return ms.ToArray();
            }
        }

        private static MyMapsBytes Desserialize(byte[] data)
        {
            var obj = new MyMapsBytes();

            using (var ms = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(ms))
                {
                    // Fields must be read in the order they were written, Int32 then Int64, or the
                    // values come out wrong.
                    obj.UserId = reader.ReadInt32();
                    obj.Expires = new DateTime(reader.ReadInt64());
                }
            }

            return obj;
        }
    }

    public class MyMapsDb
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public byte[] Coverage { get; set; }
        public string MapId { get; set; }
        public string mapName { get; set; }
        public string ProductName { get; set; }
        public int MapTypeId { get; set; }
        public bool PermissionToDownloadMap { get; set; }
        public DateTime Expires { get; set; }
        public byte[] MyMapsBytes { get; set; }
    }

    public class OMN3MapType
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The Azure Mobile Services Version attribute marks this as the record's version property,
        /// sent under the JSON name "version".
        /// </summary>
        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public int MapTypeId { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public float Scale { get; set; }
        public GPDatum MapDatum { get; set; }
        public int CountryId { get; set; }
        public int Cartographer { get; set; }
        public int SourceTilesY { get; set; }
        public int MinLevelOfDetail { get; set; }
        public int MaxLevelOfDetail { get; set; }
        public float MetresPerPixel { get; set; }
        public int MaxProcessed { get; set; }

        public byte[] Coverage { get; set; }
    }
}
