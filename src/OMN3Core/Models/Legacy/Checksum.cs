/*
 * Keeps a 16-byte MD5 checksum at the start of a seekable stream. ReserveChecksum writes 16 zero
 * bytes at offset 0 before the payload is written. WriteChecksum later hashes everything after
 * those bytes and overwrites them with the hash. ReadChecksum returns the stored 16 bytes for
 * comparison.
 */
using System.IO;
using System.Security.Cryptography;

namespace OMN3Core.Models.Legacy
{
    public static class Checksum
    {
        private const int ChecksumSize = 16;

        //we need to reserve the first 16 bytes to write the checksum later
        public static void ReserveChecksum(Stream package)
        {
            package.Seek(0, SeekOrigin.Begin);
            byte[] reservedSize = new byte[ChecksumSize];
            BinaryWriter bw = new BinaryWriter(package);
            bw.Write(reservedSize);
        }

        public static byte[] ReadChecksum(Stream package)
        {
            package.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(package);
            return reader.ReadBytes(ChecksumSize);
        }

        public static void WriteChecksum(Stream package)
        {
            var md5 = new MD5CryptoServiceProvider();
            package.Seek(ChecksumSize, SeekOrigin.Begin);
            // ComputeHash reads from the current position to the end, so the hash covers only the
            // payload and never the checksum slot itself.
            byte[] computed = md5.ComputeHash(package);
            package.Seek(0, SeekOrigin.Begin);
            BinaryWriter bw = new BinaryWriter(package);
            bw.Write(computed, 0, ChecksumSize);
        }
    }
}
