// Stand-in for AlfaReader (the maker's reader library, not served here): reads MOBI/AZW (PalmDB) metadata and cover.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AlfaReader.ReaderService.Models
{
    /// <summary>
    /// MOBI/AZW/PRC reader: PalmDB header and record list, record 0 with the PalmDOC, MOBI and EXTH
    /// headers, and the image records for the cover.
    /// </summary>
    public class MobiBook : ReaderBook
    {
        private const uint NoIndex = 0xFFFFFFFF;

        public MobiBook(string path) : base(path)
        {
        }

        public override void ExtractMetaData()
        {
            using (var file = File.OpenRead(FilePath))
            {
                var db = new PalmDb(file);
                var header = db.ReadHeader();
                IsDRM = header.Encryption != 0;

                var authors = new List<string>();
                string updatedTitle = null;
                foreach (var record in header.Exth)
                {
                    switch (record.Key)
                    {
                        case 100:
                            authors.Add(header.Text(record.Value));
                            break;
                        case 103:
                            Description = NullIfEmpty(header.Text(record.Value));
                            break;
                        case 503:
                            updatedTitle = header.Text(record.Value);
                            break;
                    }
                }

                authors.RemoveAll(a => NullIfEmpty(a) == null);
                if (authors.Count > 0)
                    AllAuthors = string.Join(", ", authors.ConvertAll(a => a.Trim()));

                var title = NullIfEmpty(updatedTitle) ?? NullIfEmpty(header.FullName) ?? NullIfEmpty(db.Name);
                if (title != null)
                    DisplayTitle = title;
            }
        }

        public override void ExtractThumb(int size)
        {
            using (var file = File.OpenRead(FilePath))
            {
                var db = new PalmDb(file);
                var header = db.ReadHeader();
                if (header.FirstImage == NoIndex || header.FirstImage >= db.RecordCount)
                    return;

                // the cover (EXTH 201), else the thumbnail (202), else the first image record
                var candidates = new List<long>();
                foreach (var type in new[] { 201, 202 })
                {
                    var offset = header.ExthNumber(type);
                    if (offset != null && offset.Value != NoIndex)
                        candidates.Add((long)header.FirstImage + offset.Value);
                }
                for (long index = header.FirstImage; index < db.RecordCount; index++)
                    candidates.Add(index);

                foreach (var index in candidates)
                {
                    var data = index < db.RecordCount ? db.ReadRecord((int)index) : new byte[0];
                    var extension = ImageExtension(data);
                    if (extension != null)
                    {
                        SaveThumb(data, extension);
                        return;
                    }
                }
            }
        }

        private static string ImageExtension(byte[] data)
        {
            if (data.Length < 4)
                return null;
            if (data[0] == 0xFF && data[1] == 0xD8)
                return ".jpg";
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
                return ".png";
            if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8')
                return ".gif";
            if (data[0] == 'B' && data[1] == 'M')
                return ".bmp";
            return null;
        }

        /// <summary>
        /// The PalmDB container: 78-byte header, then 8-byte record entries whose first field is the
        /// record's offset in the file. Numbers are big-endian.
        /// </summary>
        private sealed class PalmDb
        {
            private readonly Stream stream;
            private readonly uint[] offsets;

            public PalmDb(Stream stream)
            {
                this.stream = stream;
                var header = Read(0, 78);
                Name = Encoding.ASCII.GetString(header, 0, 32).Split('\0')[0];
                var type = Encoding.ASCII.GetString(header, 60, 8);
                if (type != "BOOKMOBI" && type != "TEXtREAd")
                    throw new InvalidDataException("Not a Mobipocket book (type " + type + ").");

                RecordCount = UInt16(header, 76);
                var list = Read(78, RecordCount * 8);
                offsets = new uint[RecordCount];
                for (var i = 0; i < RecordCount; i++)
                    offsets[i] = UInt32(list, i * 8);
            }

            public string Name { get; }

            public int RecordCount { get; }

            public byte[] ReadRecord(int index)
            {
                var end = index + 1 < RecordCount ? offsets[index + 1] : stream.Length;
                if (end < offsets[index] || end > stream.Length)
                    throw new InvalidDataException("Bad offset of record " + index + ".");
                return Read(offsets[index], (int)(end - offsets[index]));
            }

            public MobiHeader ReadHeader()
            {
                return new MobiHeader(RecordCount > 0 ? ReadRecord(0) : new byte[0]);
            }

            private byte[] Read(long position, int count)
            {
                var data = new byte[count];
                stream.Position = position;
                var done = 0;
                while (done < count)
                {
                    var read = stream.Read(data, done, count - done);
                    if (read == 0)
                        throw new EndOfStreamException("The book is truncated.");
                    done += read;
                }
                return data;
            }
        }

        /// <summary>
        /// Record 0: PalmDOC header (16 bytes), MOBI header at 16, EXTH right after it when flagged.
        /// </summary>
        private sealed class MobiHeader
        {
            private readonly Encoding encoding = Encoding.UTF8;

            public MobiHeader(byte[] record)
            {
                if (record.Length < 16)
                    throw new InvalidDataException("Record 0 is too short.");
                Encryption = UInt16(record, 12);
                Exth = new List<KeyValuePair<int, byte[]>>();
                FirstImage = NoIndex;

                if (record.Length < 24 || Encoding.ASCII.GetString(record, 16, 4) != "MOBI")
                    return;

                var headerLength = UInt32(record, 20);
                if (UInt32(record, 28) == 1252)
                    encoding = Encoding.GetEncoding(1252);
                if (record.Length >= 112)
                    FirstImage = UInt32(record, 108);

                if (record.Length >= 92)
                {
                    var nameOffset = UInt32(record, 84);
                    var nameLength = UInt32(record, 88);
                    if (nameLength > 0 && nameOffset + nameLength <= record.Length)
                        FullName = encoding.GetString(record, (int)nameOffset, (int)nameLength);
                }

                if (record.Length >= 132 && (UInt32(record, 128) & 0x40) != 0)
                    ReadExth(record, 16 + (int)headerLength);
            }

            public int Encryption { get; }

            public uint FirstImage { get; }

            public string FullName { get; }

            public List<KeyValuePair<int, byte[]>> Exth { get; }

            public string Text(byte[] data)
            {
                return encoding.GetString(data).TrimEnd('\0');
            }

            public uint? ExthNumber(int type)
            {
                foreach (var record in Exth)
                {
                    if (record.Key == type && record.Value.Length >= 4)
                        return UInt32(record.Value, 0);
                }
                return null;
            }

            private void ReadExth(byte[] record, int start)
            {
                if (start + 12 > record.Length || Encoding.ASCII.GetString(record, start, 4) != "EXTH")
                    return;

                var count = UInt32(record, start + 8);
                var position = start + 12;
                for (var i = 0; i < count && position + 8 <= record.Length; i++)
                {
                    var type = (int)UInt32(record, position);
                    var length = (int)UInt32(record, position + 4);
                    if (length < 8 || position + length > record.Length)
                        break;
                    var data = new byte[length - 8];
                    Array.Copy(record, position + 8, data, 0, data.Length);
                    Exth.Add(new KeyValuePair<int, byte[]>(type, data));
                    position += length;
                }
            }
        }

        private static int UInt16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        private static uint UInt32(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
