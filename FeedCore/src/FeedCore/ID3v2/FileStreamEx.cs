using System;
using System.IO;
using System.Text;

namespace symenia.Mobile.EvviDor.FeedCore.ID3v2 {
    /// <summary>
    /// A read-only file stream with the readers of the ID3v2 layout (big-endian numbers, syncsafe
    /// sizes, encoded texts); after SwitchToResyncronizedStream it reads the tag with the
    /// unsynchronisation undone.
    /// </summary>
    public class FileStreamEx : FileStream {
        private MemoryStream _Resync;

        public FileStreamEx(string path, FileMode mode)
            : base(path, mode, FileAccess.Read, FileShare.Read) {
        }

        public override int Read(byte[] array, int offset, int count) {
            return _Resync != null ? _Resync.Read(array, offset, count) : base.Read(array, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return _Resync != null ? _Resync.Seek(offset, origin) : base.Seek(offset, origin);
        }

        /// <summary>
        /// Reads one byte; throws at the end of the stream.
        /// </summary>
        public new byte ReadByte() {
            return ReadBytes(1)[0];
        }

        private byte[] ReadBytes(int count) {
            byte[] buf = new byte[count];
            int read = 0, n;
            while (read < count && (n = Read(buf, read, count - read)) > 0)
                read += n;
            if (read < count)
                throw new EndOfStreamException();
            return buf;
        }

        /// <summary>
        /// True when the stream starts with an ID3v2 header ("ID3").
        /// </summary>
        public bool HaveID3v2() {
            return Length >= 10 && Encoding.ASCII.GetString(ReadBytes(3), 0, 3) == "ID3";
        }

        /// <summary>
        /// Reads the version bytes: ID3v2.3.0 gives Minor 3.
        /// </summary>
        public Version ReadVersion() {
            byte[] v = ReadBytes(2);
            return new Version(2, v[0], v[1]);
        }

        /// <summary>
        /// Reads a 4 byte syncsafe size (7 bits a byte).
        /// </summary>
        public int ReadSize() {
            int size = 0;
            foreach (byte b in ReadBytes(4))
                size = (size << 7) | (b & 0x7F);
            return size;
        }

        /// <summary>
        /// Reads a big-endian unsigned number of the given byte length.
        /// </summary>
        public uint ReadUInt(int length) {
            uint value = 0;
            foreach (byte b in ReadBytes(length))
                value = (value << 8) | b;
            return value;
        }

        /// <summary>
        /// Reads a text of the given byte length; UTF-16 follows its byte order mark.
        /// </summary>
        public string ReadText(int length, ID3Info.TextEncodings encoding) {
            byte[] buf = ReadBytes(length);
            Encoding enc = GetEncoding(encoding);
            int start = 0;
            if (encoding == ID3Info.TextEncodings.UTF_16 && length >= 2 && buf[0] == 0xFE && buf[1] == 0xFF) {
                enc = Encoding.BigEndianUnicode;
                start = 2;
            }
            return enc.GetString(buf, start, length - start).TrimEnd('\0').TrimStart('\uFEFF');
        }

        private static Encoding GetEncoding(ID3Info.TextEncodings encoding) {
            switch (encoding) {
                case ID3Info.TextEncodings.UTF_16: return Encoding.Unicode;
                case ID3Info.TextEncodings.UTF_16BE: return Encoding.BigEndianUnicode;
                case ID3Info.TextEncodings.UTF8: return Encoding.UTF8;
                default: return Encoding.GetEncoding(28591);
            }
        }

        /// <summary>
        /// Reads the next size bytes of the tag, turns every 0xFF 0x00 back into 0xFF, and reads
        /// from the result from then on.
        /// </summary>
        public void SwitchToResyncronizedStream(int size) {
            byte[] raw = ReadBytes(size);
            MemoryStream ms = new MemoryStream(size);
            for (int i = 0; i < raw.Length; i++) {
                ms.WriteByte(raw[i]);
                if (raw[i] == 0xFF && i + 1 < raw.Length && raw[i + 1] == 0)
                    i++;
            }
            ms.Position = 0;
            _Resync = ms;
        }
    }
}
