using System;
using System.Text;
using omn3Functions.Shared.Suppot.Utils;
using Xunit;

namespace OMN3.Tests
{
    public class ZlibTests
    {
        [Fact]
        public void CompressedBlobsRoundTripEvenWhenTheyDoNotShrink()
        {
            // The maps and coverage rows store their bytes through InflateDeflate; short or random
            // payloads grow under zlib and must still come back whole.
            var random = new byte[3000];
            new Random(7).NextBytes(random);
            foreach (var payload in new[] { Encoding.UTF8.GetBytes("ab"), random, Encoding.UTF8.GetBytes(new string('x', 5000)) })
            {
                var packed = InflateDeflate.BytesToCompressedBytes(payload);
                Assert.Equal(payload, InflateDeflate.CompressedBytesTobytes(packed));
            }
        }
    }
}
