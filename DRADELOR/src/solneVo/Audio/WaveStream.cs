/*
 * Parses the RIFF/WAVE header of a seekable stream once, in the constructor, and then serves only
 * the bytes of the data chunk through Read. ReadHeader walks the chunks until it has seen both
 * "fmt " and "data", and records the format, the start of the data and its length. Read seeks to
 * that start plus its own position before every read, so moving the stream between calls does no
 * harm. The stream must support Position and Length. It is owned by this object, and Dispose
 * closes it.
 */
using System;
using System.IO;
using System.Text;

namespace solneVo.Audio {
    /// <summary>
    /// Reads a RIFF/WAVE file: the format of its "fmt " chunk and the bytes of its "data" chunk.
    /// Other chunks are skipped.
    /// </summary>
    public class WaveStream : IDisposable {
        private Stream m_Stream;
        private WaveFormat m_Format;
        private long m_DataPos;
        private long m_Length;
        private long m_Position;

        public WaveStream(Stream stream) {
            m_Stream = stream;
            ReadHeader();
        }
        /// <summary>
        /// Closes the underlying stream.
        /// </summary>
        public void Dispose() {
            if (m_Stream != null) {
                m_Stream.Close();
                m_Stream = null;
            }
        }

        public WaveFormat Format {
            get { return m_Format; }
        }
        /// <summary>
        /// Bytes of sample data.
        /// </summary>
        public long Length {
            get { return m_Length; }
        }

        /// <summary>
        /// Reads sample data from the current position; returns the bytes read, 0 at the end of the data.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            // Clamps the request to the bytes left in the data. Example: with Length 8, Position 6
            // and count 16, only 2 bytes are read. At the end count becomes 0, and Read returns 0.
            count = (int)Math.Min(count, m_Length - m_Position);
            m_Stream.Position = m_DataPos + m_Position;
            int read = 0;
            // Loops because Stream.Read may return fewer bytes than asked for. A zero return stops
            // early, so a data chunk that claims more bytes than the file holds gives a short
            // read.
            while (read < count) {
                int n = m_Stream.Read(buffer, offset + read, count - read);
                if (n <= 0)
                    break;
                read += n;
            }
            m_Position += read;
            return read;
        }

        private void ReadHeader() {
            // The reader is not disposed, since disposing a BinaryReader closes the stream under
            // it.
            BinaryReader br = new BinaryReader(m_Stream);
            if (ReadChunkId(br) != "RIFF")
                throw new Exception("Invalid file format");
            // The RIFF size is skipped. The chunk walk relies on the stream's Length instead.
            br.ReadInt32();
            if (ReadChunkId(br) != "WAVE")
                throw new Exception("Invalid file format");

            bool data = false;
            // Chunks may come in any order. The loop ends only when both have been seen, and a
            // file lacking either one throws once fewer than 8 bytes remain.
            while (m_Format == null || !data) {
                if (m_Stream.Position + 8 > m_Stream.Length)
                    throw new Exception("Invalid file format");
                string id = ReadChunkId(br);
                // Read as unsigned so that large sizes stay positive. Example: the 3-byte LIST
                // chunk in the tests ends 4 bytes further on, counting its pad byte.
                long size = br.ReadUInt32();
                long next = m_Stream.Position + size + (size & 1); // chunks are padded to even sizes

                if (id == "fmt ") {
                    // These are the 16 bytes of a PCM fmt chunk, in WAVEFORMATEX order.
                    short tag = br.ReadInt16();
                    short channels = br.ReadInt16();
                    int rate = br.ReadInt32();
                    int avgBytes = br.ReadInt32();
                    short blockAlign = br.ReadInt16();
                    short bits = br.ReadInt16();

                    m_Format = new WaveFormat(rate, bits, channels);
                    m_Format.wFormatTag = tag;
                    m_Format.nAvgBytesPerSec = avgBytes;
                    m_Format.nBlockAlign = blockAlign;
                    // cbSize exists only in a fmt chunk of 18 bytes or more. Any bytes after it
                    // are skipped by the seek to next.
                    if (size >= 18)
                        m_Format.cbSize = br.ReadInt16();
                }
                else if (id == "data") {
                    data = true;
                    // Only the position of the samples is recorded here. They are read later by
                    // Read.
                    m_DataPos = m_Stream.Position;
                    m_Length = size;
                }
                // This seek skips the unread rest of fmt, the sample bytes and any unknown chunk.
                m_Stream.Position = next;
            }
            m_Position = 0;
        }
        private static string ReadChunkId(BinaryReader br) {
            // A short read at the end of the stream gives fewer than four characters, and that
            // string matches no chunk id.
            return Encoding.ASCII.GetString(br.ReadBytes(4));
        }
    }
}
