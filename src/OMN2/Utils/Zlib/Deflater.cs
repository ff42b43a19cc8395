using System;
using System.IO;
using System.IO.Compression;

namespace OMN2.Utils.Zlib
{
    /// <summary>
    /// zlib compression of one input: SetInput, Finish, then Deflate fills the buffer it is given
    /// and returns the bytes written; later calls return what did not fit.
    /// </summary>
    public class Deflater
    {
        private readonly CompressionLevel _level;
        private byte[] _input = Array.Empty<byte>();
        private byte[] _output;
        private int _taken;

        public Deflater(int level)
        {
            _level = level == 0 ? CompressionLevel.NoCompression : level < 6 ? CompressionLevel.Fastest : CompressionLevel.SmallestSize;
        }

        public void SetInput(byte[] input)
        {
            _input = input;
            _output = null;
            _taken = 0;
        }

        public void Finish()
        {
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, _level))
                    z.Write(_input, 0, _input.Length);
                _output = ms.ToArray();
            }
        }

        public bool IsFinished => _output != null && _taken >= _output.Length;

        public int Deflate(byte[] output)
        {
            if (_output == null)
                return 0;
            int n = Math.Min(output.Length, _output.Length - _taken);
            Array.Copy(_output, _taken, output, 0, n);
            _taken += n;
            return n;
        }
    }

    /// <summary>
    /// zlib decompression: SetInput, then Inflate fills the buffer it is given and returns the
    /// bytes written.
    /// </summary>
    public class Inflater
    {
        private ZLibStream _stream;

        public void SetInput(byte[] input) => SetInput(input, 0, input.Length);

        public void SetInput(byte[] input, int offset, int count)
        {
            _stream = new ZLibStream(new MemoryStream(input, offset, count), CompressionMode.Decompress);
        }

        public int Inflate(byte[] output)
        {
            int total = 0, n;
            while (total < output.Length && (n = _stream.Read(output, total, output.Length - total)) > 0)
                total += n;
            return total;
        }
    }
}
