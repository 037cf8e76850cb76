// Stand-in of ComponentAce zlib's ZStream: the members DataDeflate calls, handing the real work to
// System.IO.Compression's zlib format. As zlib does, data that does not shrink is stored, and a
// stream that ends before its Adler-32 check is an error.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public sealed class ZStream
    {
        public const int Z_NO_FLUSH = 0;
        public const int Z_FINISH = 4;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_STREAM_ERROR = -2;
        public const int Z_DATA_ERROR = -3;
        public const int Z_BUF_ERROR = -5;
        public const int Z_NO_COMPRESSION = 0;
        public const int Z_BEST_SPEED = 1;
        public const int Z_BEST_COMPRESSION = 9;

        public byte[] next_in;
        public int next_in_index;
        public int avail_in;
        public long total_in;
        public byte[] next_out;
        public int next_out_index;
        public int avail_out;
        public long total_out;
        public string msg;

        MemoryStream m_Input;
        CompressionLevel m_Level;
        byte[] m_Pending;
        int m_PendingPos;

        public int deflateInit(int level)
        {
            // Only 0, 1 and 9 get their own CompressionLevel; every other level, 2 to 8 or -1,
            // becomes Optimal, while zlib honours each level 0 to 9.
            m_Level = level == Z_NO_COMPRESSION ? CompressionLevel.NoCompression
                : level == Z_BEST_SPEED ? CompressionLevel.Fastest
                : level == Z_BEST_COMPRESSION ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
            m_Input = new MemoryStream();
            return Z_OK;
        }

        public int deflate(int flush)
        {
            if (m_Input == null) return Z_STREAM_ERROR;
            if (m_Pending == null)
            {
                TakeInput();
                // Without Z_FINISH input is only buffered and nothing comes out; zlib's deflate
                // may emit bytes before the finish.
                if (flush != Z_FINISH) return Z_OK;
                m_Pending = Pack(m_Level);
                if (m_Pending.Length > m_Input.Length)
                {
                    var stored = Pack(CompressionLevel.NoCompression);
                    if (stored.Length < m_Pending.Length) m_Pending = stored;
                }
                m_PendingPos = 0;
            }
            return GiveOutput();
        }

        byte[] Pack(CompressionLevel level)
        {
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, level, true)) m_Input.WriteTo(z);
            return packed.ToArray();
        }

        public int deflateEnd()
        {
            m_Input = null;
            m_Pending = null;
            return Z_OK;
        }

        public int inflateInit()
        {
            m_Input = new MemoryStream();
            return Z_OK;
        }

        public int inflate(int flush)
        {
            if (m_Input == null) return Z_STREAM_ERROR;
            if (m_Pending == null)
            {
                // All input so far is decoded at once, so a stream not yet fully supplied fails
                // with Z_DATA_ERROR instead of waiting for more input as zlib does.
                TakeInput();
                var plain = new MemoryStream();
                try
                {
                    m_Input.Position = 0;
                    using (var z = new ZLibStream(m_Input, CompressionMode.Decompress, true)) z.CopyTo(plain);
                }
                catch (InvalidDataException e)
                {
                    msg = e.Message;
                    return Z_DATA_ERROR;
                }
                var input = m_Input.ToArray();
                var output = plain.ToArray();
                if (input.Length < 6 || System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(input.AsSpan(input.Length - 4)) != Adler32(output))
                {
                    msg = "incomplete or corrupt stream";
                    return Z_DATA_ERROR;
                }
                m_Pending = output;
                m_PendingPos = 0;
            }
            return GiveOutput();
        }

        public int inflateEnd()
        {
            m_Input = null;
            m_Pending = null;
            return Z_OK;
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        void TakeInput()
        {
            if (avail_in <= 0) return;
            m_Input.Write(next_in, next_in_index, avail_in);
            next_in_index += avail_in;
            total_in += avail_in;
            avail_in = 0;
        }

        int GiveOutput()
        {
            int left = m_Pending.Length - m_PendingPos;
            int n = Math.Min(left, Math.Min(avail_out, next_out.Length - next_out_index));
            if (n == 0 && left > 0) return Z_BUF_ERROR;
            Buffer.BlockCopy(m_Pending, m_PendingPos, next_out, next_out_index, n);
            m_PendingPos += n;
            next_out_index += n;
            avail_out -= n;
            total_out += n;
            return m_PendingPos == m_Pending.Length ? Z_STREAM_END : Z_OK;
        }
    }
}
