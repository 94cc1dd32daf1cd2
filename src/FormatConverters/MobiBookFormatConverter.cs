/*
 * Reads a PalmDB container into memory, checks its record table and first-record headers, and
 * extracts the text, EXTH metadata and image records. The text records are decompressed and
 * joined, cut to the first KF8 flow when there is one, decoded with the header's code page, and
 * rewritten as one XHTML document through HtmlAgilityPack and an XmlWriter. Package then builds
 * the OPF, NCX and container XML around that document and the images, and Zip writes everything as
 * an EPUB archive. The file bytes and record offsets live in fields set by BuildEpub, so every
 * record helper needs BuildEpub to have run for the current file.
 */
namespace Kindlian.FormatConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using HtmlAgilityPack;

    /// <summary>
    /// Converts a Mobipocket book (MOBI/AZW/PRC, PalmDOC or uncompressed text) into an EPUB 2 file.
    /// Books with DRM or HUFF/CDIC compression are refused with the reason in <see cref="Log"/>.
    /// </summary>
    public class MobiBookFormatConverter : IBookFormatConverter
    {
        /// <summary>
        /// Marks "no record" in header fields such as the first image, the FDST index and the cover
        /// offset.
        /// </summary>
        private const uint None = 0xFFFFFFFF;
        private const string Xhtml = "http://www.w3.org/1999/xhtml";
        private static readonly XNamespace Opf = "http://www.idpf.org/2007/opf";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Ncx = "http://www.daisy.org/z3986/2005/ncx/";
        private static readonly XNamespace Container = "urn:oasis:names:tc:opendocument:xmlns:container";
        /// <summary>
        /// These elements are written without children and closed in the short form.
        /// </summary>
        private static readonly HashSet<string> VoidElements = new HashSet<string> { "br", "hr", "img", "col", "area", "wbr" };
        /// <summary>
        /// These elements are dropped together with everything inside them.
        /// </summary>
        private static readonly HashSet<string> SkippedElements = new HashSet<string> { "head", "script", "style", "title", "meta", "link", "guide", "reference" };
        /// <summary>
        /// Mobipocket index and position attributes are not copied. ImageSource reads recindex
        /// itself before this list discards it.
        /// </summary>
        private static readonly HashSet<string> SkippedAttributes = new HashSet<string> { "filepos", "recindex", "hirecindex", "lorecindex", "mediarecindex", "aid", "xmlns" };

        /// <summary>
        /// Standard CRC-32 table for the reflected polynomial 0xEDB88320, as the zip format uses;
        /// Zip feeds every entry's uncompressed bytes through it.
        /// </summary>
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        /// <summary>
        /// Both fields are replaced at the start of each BuildEpub; Record, ReadText,
        /// CutToFirstFlow and ReadImages all read them.
        /// </summary>
        private byte[] data;
        private uint[] offsets;

        /// <summary>
        /// Gets or sets the book to convert (the input of <see cref="Convert"/>).
        /// </summary>
        public string FilePath { get; set; }

        public StringBuilder Log { get; set; } = new StringBuilder();

        public string OutputExtension => ".epub";

        public string[] InputExtension { get; } = { ".mobi", ".azw", ".azw3", ".prc" };

        /// <summary>
        /// Converts synchronously: Log is complete when the task is returned. The result is the EPUB path, or null.
        /// </summary>
        public Task<string> ConvertAsync(string filepat)
        {
            // The work runs synchronously on the calling thread; the Task only wraps the finished
            // result.
            FilePath = filepat;
            return Task.FromResult(Convert());
        }

        /// <summary>
        /// Converts <see cref="FilePath"/> into an EPUB beside it (or in the temp folder when that is not
        /// possible) and returns its path; on failure returns null and writes the reason into Log.
        /// </summary>
        public string Convert()
        {
            // Log holds only the current conversion's messages.
            Log.Clear();
            try
            {
                var epub = BuildEpub();
                // A null from BuildEpub means it already logged its refusal, so nothing is saved.
                return epub == null ? null : Save(epub);
            }
            catch (Exception ex)
            {
                Log.AppendLine("Cannot convert " + Path.GetFileName(FilePath) + ": " + ex.Message);
                return null;
            }
        }

        private byte[] BuildEpub()
        {
            data = File.ReadAllBytes(FilePath);
            // The PalmDB header is 78 bytes long. Bytes 60 to 67 hold the type and creator:
            // "BOOKMOBI" for Mobipocket, "TEXtREAd" for PalmDOC text.
            var type = data.Length >= 78 ? Encoding.ASCII.GetString(data, 60, 8) : string.Empty;
            if (type != "BOOKMOBI" && type != "TEXtREAd")
                return Refuse("it is not a Mobipocket (PalmDB) book.");

            // The record count is a big-endian 16-bit value at 76, and each record entry takes 8
            // bytes starting with a 4-byte offset. For example, 3 records need 78 + 24 = 102
            // bytes. At least two records are required: the header and one text record.
            var count = Word(data, 76);
            if (78 + count * 8 > data.Length || count < 2)
                return Refuse("the record list is damaged.");
            offsets = new uint[count];
            for (var i = 0; i < count; i++)
            {
                offsets[i] = Dword(data, 78 + i * 8);
                // Offsets must stay inside the file and never decrease, so Record never computes a
                // negative length or copies past the end.
                if (offsets[i] > data.Length || (i > 0 && offsets[i] < offsets[i - 1]))
                    return Refuse("the record list is damaged.");
            }

            // Record 0 begins with the PalmDOC header: compression at offset 0 (1 = none, 2 =
            // PalmDOC) and the encryption type at 12.
            var header = Record(0);
            var compression = Word(header, 0);
            if (Word(header, 12) != 0)
                return Refuse("the book is protected by DRM.");
            // 17480 is the compression value that the refusal message names HUFF/CDIC.
            if (compression == 17480)
                return Refuse("HUFF/CDIC compression is not supported.");
            if (compression != 1 && compression != 2)
                return Refuse("unknown compression " + compression + ".");

            // A MOBI header starts at offset 16 of record 0. At least 132 bytes are required, so
            // that the EXTH flag at 128 can be read.
            var hasMobi = header.Length >= 132 && Encoding.ASCII.GetString(header, 16, 4) == "MOBI";
            var mobiLength = hasMobi ? (int)Dword(header, 20) : 0;
            // Code page 1252 is the default; 65001 in the MOBI header's encoding field selects
            // UTF-8.
            var encoding = Encoding.GetEncoding(1252);
            if (hasMobi && Dword(header, 28) == 65001)
                encoding = Encoding.UTF8;
            // A header length of 0xE4 means the MOBI header reaches 16 + 0xE4 = 0xF4, so the two
            // flag bytes at 0xF2 lie inside it.
            var extraFlags = hasMobi && mobiLength >= 0xE4 && header.Length >= 0xF4 ? Word(header, 0xF2) : 0;
            var firstImage = hasMobi ? Dword(header, 108) : None;
            // Bit 0x40 at offset 128 announces EXTH, which follows right after the MOBI header.
            // For example, a header length of 0xE8 puts EXTH at 0xF8.
            var exth = hasMobi && (Dword(header, 128) & 0x40) != 0 ? ReadExth(header, 16 + mobiLength) : new Dictionary<int, List<byte[]>>();

            var text = ReadText(header, compression, extraFlags);
            // A version of 8 or more at offset 36 marks a KF8 book, whose FDST record index sits
            // at 0xC0.
            if (hasMobi && mobiLength >= 0xE4 && Dword(header, 36) >= 8)
                text = CutToFirstFlow(text, Dword(header, 0xC0));
            var html = encoding.GetString(text);
            if (type == "TEXtREAd")
                html = PlainTextToHtml(html);

            // The title comes from the first of these sources that is not blank: EXTH 503, the
            // full name given by offset and length at 84 and 88, the 32-byte PalmDB name, and
            // finally the file name.
            var title = ExthText(exth, 503, encoding).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(title) && hasMobi && (long)Dword(header, 84) + Dword(header, 88) <= header.Length)
                title = encoding.GetString(header, (int)Dword(header, 84), (int)Dword(header, 88));
            // The PalmDB name is cut at the first NUL and its underscores become spaces, so
            // "My_Book" followed by NULs gives "My Book".
            if (string.IsNullOrWhiteSpace(title))
                title = Encoding.ASCII.GetString(data, 0, 32).Split('\0')[0].Replace('_', ' ');
            if (string.IsNullOrWhiteSpace(title))
                title = Path.GetFileNameWithoutExtension(FilePath);

            var images = ReadImages(firstImage);
            // EXTH 201 gives the cover's offset from the first image record. Image keys start at
            // 1, so an offset of 0 becomes key 1.
            var cover = exth.ContainsKey(201) && exth[201][0].Length >= 4 ? Dword(exth[201][0], 0) : None;
            // A coverIndex of 0 means no cover, because no image key is 0.
            var coverIndex = cover != None && images.ContainsKey((int)cover + 1) ? (int)cover + 1 : 0;
            title = title.Trim();
            // EXTH 100 entries become the authors (all of them), 103 the description, and 524 the
            // language, with "en" when the book has none.
            return Package(title, ExthText(exth, 100, encoding), ExthText(exth, 103, encoding).FirstOrDefault(),
                ExthText(exth, 524, encoding).FirstOrDefault() ?? "en", coverIndex, MakeXhtml(html, title, images), images);
        }

        private byte[] Refuse(string reason)
        {
            Log.AppendLine("Cannot convert " + Path.GetFileName(FilePath) + ": " + reason);
            return null;
        }

        private byte[] Record(int index)
        {
            // The last record runs to the end of the file.
            var end = index + 1 < offsets.Length ? offsets[index + 1] : (uint)data.Length;
            var record = new byte[end - offsets[index]];
            Buffer.BlockCopy(data, (int)offsets[index], record, 0, record.Length);
            return record;
        }

        private byte[] ReadText(byte[] header, int compression, int extraFlags)
        {
            var textLength = Dword(header, 4);
            var textRecords = Word(header, 8);
            // The initial capacity is capped at 64 MiB, so a huge declared text length does not
            // allocate memory in advance.
            var text = new List<byte>((int)Math.Min(textLength, 64 * 1024 * 1024));
            for (var i = 1; i <= textRecords && i < offsets.Length; i++)
            {
                var record = Record(i);
                var size = RecordTextSize(record, extraFlags);
                if (compression == 2)
                    Unpack(record, size, text);
                else
                    text.AddRange(record.Take(size));
            }
            // Decompression can produce more bytes than the declared length; the surplus is cut
            // off here.
            if (text.Count > textLength)
                text.RemoveRange((int)textLength, text.Count - (int)textLength);
            return text.ToArray();
        }

        /// <summary>
        /// Size of a text record without its trailing entries: one backward-encoded size at the end of the
        /// record for each extra-data flag above bit 0, then (bit 0) the multibyte overlap bytes.
        /// </summary>
        private static int RecordTextSize(byte[] record, int extraFlags)
        {
            // Trailing entries are removed from the end of the record, one for each set flag above
            // bit 0, and the multibyte overlap (bit 0) is removed last.
            var size = record.Length;
            for (var flags = extraFlags >> 1; flags != 0; flags >>= 1)
            {
                if ((flags & 1) == 0)
                    continue;
                var entry = 0;
                // Each entry's size is read backwards from the current end, 7 bits per byte,
                // stopping at a byte with its high bit set or after four bytes. For example, a
                // last byte of 0x83 gives an entry of 3 bytes, which shrinks a 100-byte record to
                // 97.
                for (int shift = 0, pos = size - 1; pos >= 0 && shift < 28; shift += 7, pos--)
                {
                    entry |= (record[pos] & 0x7F) << shift;
                    if ((record[pos] & 0x80) != 0)
                        break;
                }
                // Math.Min keeps size from going negative when a size byte is damaged.
                size -= Math.Min(entry, size);
            }
            // The low two bits of the last remaining byte, plus one, give the overlap length; for
            // example, a byte ending in 01 removes 2 bytes.
            if ((extraFlags & 1) != 0 && size > 0)
                size -= Math.Min((record[size - 1] & 3) + 1, size);
            return size;
        }

        /// <summary>
        /// PalmDOC LZ77: 0x01-0x08 copy that many literal bytes, 0x09-0x7F (and 0) literal, 0x80-0xBF with the
        /// next byte an 11-bit distance and 3-bit length (+3), 0xC0-0xFF a space followed by the byte XOR 0x80.
        /// </summary>
        private static void Unpack(byte[] record, int size, List<byte> output)
        {
            // Back-references may only reach output from this record, not from earlier records in
            // the shared list.
            var start = output.Count;
            for (var i = 0; i < size;)
            {
                int c = record[i++];
                if (c >= 1 && c <= 8)
                {
                    // A literal run cut short by the end of the record copies only what is there.
                    for (var n = 0; n < c && i < size; n++)
                        output.Add(record[i++]);
                }
                else if (c < 0x80)
                    output.Add((byte)c);
                else if (c >= 0xC0)
                {
                    // Bytes 0xC0 to 0xFF expand to two bytes; for example, 0xE5 gives a space
                    // followed by 0x65.
                    output.Add(0x20);
                    output.Add((byte)(c ^ 0x80));
                }
                else if (i < size)
                {
                    // For example, 0x80 0x1B gives pair 0x801B: distance (0x801B >> 3) & 0x7FF = 3
                    // and length 3 + 3 = 6. The copy overlaps itself, so "abc" becomes "abcabc". A
                    // pair byte with no partner at the end of the record is dropped.
                    var pair = (c << 8) | record[i++];
                    var distance = (pair >> 3) & 0x7FF;
                    var length = (pair & 7) + 3;
                    // A distance of 0, or one reaching before this record's first output byte,
                    // stops the conversion with an exception that Convert logs.
                    if (distance == 0 || distance > output.Count - start)
                        throw new InvalidDataException("corrupt PalmDOC data.");
                    for (var n = 0; n < length; n++)
                        output.Add(output[output.Count - distance]);
                }
            }
        }

        /// <summary>
        /// KF8 books keep several flows (text, CSS, SVG) in the text records; the FDST record says where the first ends.
        /// </summary>
        private byte[] CutToFirstFlow(byte[] text, uint fdst)
        {
            // Every check that fails returns the text unchanged, so a missing or damaged FDST
            // never aborts the conversion.
            if (fdst == None || fdst >= offsets.Length)
                return text;
            var record = Record((int)fdst);
            if (record.Length < 12 || Encoding.ASCII.GetString(record, 0, 4) != "FDST")
                return text;
            // The FDST record holds the offset of its table at 4 and the flow count at 8. Each
            // table entry is a pair of start and end positions, and the first flow's end is at
            // table + 4.
            var table = (int)Dword(record, 4);
            if (Dword(record, 8) == 0 || table + 8 > record.Length)
                return text;
            var end = Math.Min(Dword(record, table + 4), (uint)text.Length);
            return text.Take((int)end).ToArray();
        }

        private static Dictionary<int, List<byte[]>> ReadExth(byte[] header, int start)
        {
            var result = new Dictionary<int, List<byte[]>>();
            // EXTH starts with its tag, a length at 4 and a record count at 8; the records begin
            // at start + 12.
            if (start + 12 > header.Length || Encoding.ASCII.GetString(header, start, 4) != "EXTH")
                return result;
            var pos = start + 12;
            for (var n = Dword(header, start + 8); n > 0 && pos + 8 <= header.Length; n--)
            {
                var type = (int)Dword(header, pos);
                var length = (int)Dword(header, pos + 4);
                // Each record's length includes its 8-byte type and length header. A record
                // shorter than that, or one running past the header, ends the scan and keeps what
                // was read so far.
                if (length < 8 || pos + length > header.Length)
                    break;
                if (!result.ContainsKey(type))
                    result[type] = new List<byte[]>();
                // Repeated types are kept in file order; several author records all end up in the
                // list for type 100.
                result[type].Add(header.Skip(pos + 8).Take(length - 8).ToArray());
                pos += length;
            }
            return result;
        }

        private static IEnumerable<string> ExthText(Dictionary<int, List<byte[]>> exth, int type, Encoding encoding)
        {
            // Values are trimmed of NULs and spaces, and empty ones are dropped; a type that is
            // absent yields an empty sequence.
            return exth.TryGetValue(type, out var values)
                ? values.Select(v => encoding.GetString(v).Trim('\0', ' ')).Where(v => v.Length > 0)
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Image records by recindex (1 = the first image record), with their file extension; stops at a KF8 boundary.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, byte[]>> ReadImages(uint firstImage)
        {
            var images = new Dictionary<int, KeyValuePair<string, byte[]>>();
            // The long loop variable keeps i - firstImage + 1 free of unsigned arithmetic. A
            // firstImage beyond the record list reads nothing.
            for (var i = (long)firstImage; firstImage != None && i < offsets.Length; i++)
            {
                var record = Record((int)i);
                // A BOUNDARY record ends the scan, so the records after it are not read as images.
                if (record.Length >= 8 && Encoding.ASCII.GetString(record, 0, 8) == "BOUNDARY")
                    break;
                // The type is recognised from leading magic bytes. Records with no known signature
                // get no key, but they still use up their index, so the numbering stays aligned
                // with recindex.
                var ext = record.Length < 4 ? null
                    : record[0] == 0xFF && record[1] == 0xD8 ? "jpg"
                    : record[0] == 0x89 && record[1] == 'P' && record[2] == 'N' && record[3] == 'G' ? "png"
                    : record[0] == 'G' && record[1] == 'I' && record[2] == 'F' && record[3] == '8' ? "gif"
                    : record[0] == 'B' && record[1] == 'M' ? "bmp" : null;
                // Keys are 1-based from the first image record; for example, with firstImage 120,
                // record 122 gets key 3.
                if (ext != null)
                    images[(int)(i - firstImage + 1)] = new KeyValuePair<string, byte[]>(ext, record);
            }
            return images;
        }

        private static string PlainTextToHtml(string text)
        {
            var html = new StringBuilder("<html><body>");
            // Blank lines are dropped, and every other line becomes its own HTML-encoded
            // paragraph; "a\r\n\r\nb" gives <p>a</p><p>b</p>.
            foreach (var line in text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0))
                html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>");
            return html.Append("</body></html>").ToString();
        }

        /// <summary>
        /// Rewrites the book's HTML as well-formed XHTML: the tree parsed by HtmlAgilityPack is written out with an
        /// XmlWriter, keeping body content only; page breaks become divs, images point into images/.
        /// </summary>
        private static byte[] MakeXhtml(string html, string title, Dictionary<int, KeyValuePair<string, byte[]>> images)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            // The output is UTF-8 without a byte order mark, and Package stores it unchanged as
            // text.xhtml.
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("html", Xhtml);
                    writer.WriteStartElement("head", Xhtml);
                    writer.WriteElementString("title", Xhtml, CleanText(title));
                    writer.WriteEndElement();
                    writer.WriteStartElement("body", Xhtml);
                    // Only the content of the parsed document goes into the new body, so any head
                    // or body of the source is unwrapped or skipped by WriteElement.
                    WriteChildren(writer, document.DocumentNode, images);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return stream.ToArray();
            }
        }

        private static void WriteChildren(XmlWriter writer, HtmlNode parent, Dictionary<int, KeyValuePair<string, byte[]>> images)
        {
            foreach (var node in parent.ChildNodes)
            {
                // HTML entities such as &nbsp; are not defined in XML, so text is decoded first
                // and WriteString escapes it again as XML. Comment nodes are not written.
                if (node.NodeType == HtmlNodeType.Text)
                    writer.WriteString(CleanText(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text)));
                else if (node.NodeType == HtmlNodeType.Element)
                    WriteElement(writer, node, images);
            }
        }

        private static void WriteElement(XmlWriter writer, HtmlNode node, Dictionary<int, KeyValuePair<string, byte[]>> images)
        {
            var name = node.Name.ToLowerInvariant();
            if (SkippedElements.Contains(name))
                return;
            // mbp:pagebreak is matched by name before the rule below, which would otherwise unwrap
            // any prefixed name.
            if (name == "mbp:pagebreak")
            {
                writer.WriteStartElement("div", Xhtml);
                writer.WriteAttributeString("style", "page-break-after: always");
                writer.WriteFullEndElement();
                return;
            }
            // The element itself is dropped but its children are kept, so text inside an unknown
            // or prefixed tag survives.
            if (name == "html" || name == "body" || name.Contains(':') || !IsXmlName(name))
            {
                WriteChildren(writer, node, images);
                return;
            }

            string source = null;
            // An img whose image cannot be resolved is left out entirely.
            if (name == "img" && (source = ImageSource(node, images)) == null)
                return;

            // XmlWriter refuses an attribute that is written twice. Names already written are
            // recorded here, so for example a center element's own style attribute is skipped
            // after the generated one.
            var written = new HashSet<string>();
            writer.WriteStartElement(name == "font" ? "span" : name == "center" ? "div" : name, Xhtml);
            if (name == "center")
                written.Add(WriteAttribute(writer, "style", "text-align: center"));
            if (source != null)
            {
                written.Add(WriteAttribute(writer, "src", source));
                written.Add(WriteAttribute(writer, "alt", HtmlEntity.DeEntitize(node.GetAttributeValue("alt", string.Empty))));
            }
            // font becomes a bare span: none of its attributes are copied.
            foreach (var attribute in name == "font" ? Enumerable.Empty<HtmlAttribute>() : node.Attributes)
            {
                var key = attribute.Name.ToLowerInvariant();
                var value = HtmlEntity.DeEntitize(attribute.Value ?? string.Empty);
                if (written.Contains(key) || SkippedAttributes.Contains(key) || key.Contains(':') || !IsXmlName(key))
                    continue;
                // Only fragment, http, https and mailto links are kept; any other href is dropped.
                if (key == "href" && !value.StartsWith("#") && !value.StartsWith("http:") && !value.StartsWith("https:") && !value.StartsWith("mailto:"))
                    continue;
                written.Add(WriteAttribute(writer, key, value));
            }

            // The attributes must be complete before any child is written, because XmlWriter
            // cannot add them once content has started.
            if (VoidElements.Contains(name))
            {
                writer.WriteEndElement();
                return;
            }
            // WriteFullEndElement writes an end tag even for an empty div or p, instead of the
            // short form that void elements get.
            WriteChildren(writer, node, images);
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// MOBI 6 names an image by recindex="00001"; KF8 by src="kindle:embed:0001?mime=..." (base 32).
        /// </summary>
        private static string ImageSource(HtmlNode img, Dictionary<int, KeyValuePair<string, byte[]>> images)
        {
            var index = 0;
            var recindex = img.GetAttributeValue("recindex", null);
            var src = img.GetAttributeValue("src", string.Empty);
            // recindex is decimal, so "00001" gives 1. A value that cannot be parsed leaves index
            // at 0, which matches no image.
            if (recindex != null)
                int.TryParse(recindex.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
            else if (src.StartsWith("kindle:embed:", StringComparison.OrdinalIgnoreCase))
            {
                // The 13 characters of "kindle:embed:" are skipped, and digits are read in base 32
                // up to the first non-alphanumeric character; for example, "000A?mime=image/jpeg"
                // gives 10.
                foreach (var digit in src.Substring(13).TakeWhile(char.IsLetterOrDigit))
                    index = index * 32 + (char.IsDigit(digit) ? digit - '0' : char.ToUpperInvariant(digit) - 'A' + 10);
            }
            return images.TryGetValue(index, out var image) ? "images/" + ImageName(index, image.Key) : null;
        }

        private static string WriteAttribute(XmlWriter writer, string name, string value)
        {
            writer.WriteAttributeString(name, CleanText(value));
            return name;
        }

        private static bool IsXmlName(string name)
        {
            // EncodeLocalName returns the name unchanged only when it is already a valid XML name;
            // for example, "1st" is altered, so it counts as invalid.
            return name.Length > 0 && XmlConvert.EncodeLocalName(name) == name;
        }

        private static string CleanText(string text)
        {
            // Characters that XML does not allow, such as most control characters, are removed so
            // that XmlWriter does not throw.
            return new string(text.Where(XmlConvert.IsXmlChar).ToArray());
        }

        private static string ImageName(int index, string ext)
        {
            // For example, index 3 with ext "jpg" gives "image00003.jpg"; the manifest, the zip
            // entries and ImageSource all use this one form.
            return "image" + index.ToString("00000", CultureInfo.InvariantCulture) + "." + ext;
        }

        private static byte[] Package(string title, IEnumerable<string> authors, string description, string language, int cover,
            byte[] xhtml, Dictionary<int, KeyValuePair<string, byte[]>> images)
        {
            // A new identifier is made for each conversion and shared by the OPF identifier and
            // the NCX dtb:uid.
            var uid = "urn:uuid:" + Guid.NewGuid();
            var metadata = new XElement(Opf + "metadata",
                new XAttribute(XNamespace.Xmlns + "dc", Dc),
                new XElement(Dc + "title", CleanText(title)),
                authors.Select(a => new XElement(Dc + "creator", CleanText(a))),
                new XElement(Dc + "language", CleanText(language)),
                new XElement(Dc + "identifier", new XAttribute("id", "BookId"), uid),
                description == null ? null : new XElement(Dc + "description", CleanText(description)),
                cover == 0 ? null : new XElement(Opf + "meta", new XAttribute("name", "cover"), new XAttribute("content", "image" + cover)));
            // Image item ids are "image" plus the key, which is the value the cover meta points
            // to. The file extension jpg is given the media type image/jpeg.
            var manifest = new XElement(Opf + "manifest",
                new XElement(Opf + "item", new XAttribute("id", "ncx"), new XAttribute("href", "toc.ncx"), new XAttribute("media-type", "application/x-dtbncx+xml")),
                new XElement(Opf + "item", new XAttribute("id", "text"), new XAttribute("href", "text.xhtml"), new XAttribute("media-type", "application/xhtml+xml")),
                images.OrderBy(i => i.Key).Select(i => new XElement(Opf + "item", new XAttribute("id", "image" + i.Key),
                    new XAttribute("href", "images/" + ImageName(i.Key, i.Value.Key)),
                    new XAttribute("media-type", "image/" + (i.Value.Key == "jpg" ? "jpeg" : i.Value.Key)))));
            // The spine and the NCX each hold the single text document, so the whole book is one
            // reading item with one navigation point.
            var opf = new XElement(Opf + "package", new XAttribute("version", "2.0"), new XAttribute("unique-identifier", "BookId"),
                metadata, manifest, new XElement(Opf + "spine", new XAttribute("toc", "ncx"), new XElement(Opf + "itemref", new XAttribute("idref", "text"))));

            var ncx = new XElement(Ncx + "ncx", new XAttribute("version", "2005-1"),
                new XElement(Ncx + "head",
                    new XElement(Ncx + "meta", new XAttribute("name", "dtb:uid"), new XAttribute("content", uid)),
                    new XElement(Ncx + "meta", new XAttribute("name", "dtb:depth"), new XAttribute("content", "1")),
                    new XElement(Ncx + "meta", new XAttribute("name", "dtb:totalPageCount"), new XAttribute("content", "0")),
                    new XElement(Ncx + "meta", new XAttribute("name", "dtb:maxPageNumber"), new XAttribute("content", "0"))),
                new XElement(Ncx + "docTitle", new XElement(Ncx + "text", CleanText(title))),
                new XElement(Ncx + "navMap", new XElement(Ncx + "navPoint", new XAttribute("id", "navpoint-1"), new XAttribute("playOrder", "1"),
                    new XElement(Ncx + "navLabel", new XElement(Ncx + "text", CleanText(title))),
                    new XElement(Ncx + "content", new XAttribute("src", "text.xhtml")))));

            var container = new XElement(Container + "container", new XAttribute("version", "1.0"),
                new XElement(Container + "rootfiles", new XElement(Container + "rootfile",
                    new XAttribute("full-path", "OEBPS/content.opf"), new XAttribute("media-type", "application/oebps-package+xml"))));

            // The third value selects storing without compression. mimetype and the images are
            // stored, and the XML and XHTML are deflated.
            var entries = new List<Tuple<string, byte[], bool>>
            {
                Tuple.Create("mimetype", Encoding.ASCII.GetBytes("application/epub+zip"), true),
                Tuple.Create("META-INF/container.xml", XmlBytes(container), false),
                Tuple.Create("OEBPS/content.opf", XmlBytes(opf), false),
                Tuple.Create("OEBPS/toc.ncx", XmlBytes(ncx), false),
                Tuple.Create("OEBPS/text.xhtml", xhtml, false)
            };
            // Images follow the text in key order, matching their order in the manifest.
            entries.AddRange(images.OrderBy(i => i.Key).Select(i => Tuple.Create("OEBPS/images/" + ImageName(i.Key, i.Value.Key), i.Value.Value, true)));
            return Zip(entries);
        }

        private static byte[] XmlBytes(XElement root)
        {
            using (var stream = new MemoryStream())
            {
                // The XML is written as UTF-8 without a byte order mark.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    new XDocument(root).Save(writer);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the EPUB beside the book; when that folder is read-only, or an EPUB of that name is already
        /// there, writes it to the temp folder instead.
        /// </summary>
        private string Save(byte[] epub)
        {
            var target = Path.ChangeExtension(FilePath, OutputExtension);
            // An existing file beside the book is never overwritten; in that case the temp folder
            // is used instead.
            if (!File.Exists(target))
            {
                try
                {
                    File.WriteAllBytes(target, epub);
                    return target;
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                }
            }
            // File.WriteAllBytes overwrites any file of the same name already in the temp folder.
            target = Path.Combine(Path.GetTempPath(), Path.GetFileName(target));
            File.WriteAllBytes(target, epub);
            return target;
        }

        private static int Word(byte[] bytes, int at)
        {
            // Big-endian read that returns 0 instead of throwing when the value would run past the
            // array. A short header therefore reads as no encryption and as compression 0.
            return at + 2 <= bytes.Length ? (bytes[at] << 8) | bytes[at + 1] : 0;
        }

        private static uint Dword(byte[] bytes, int at)
        {
            // Same rule as Word, for 32 bits.
            return at + 4 <= bytes.Length ? (uint)((bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3]) : 0;
        }

        /// <summary>
        /// Writes the zip by hand: ZipArchive on .NET Framework deflates every non-empty entry even at
        /// NoCompression, but EPUB needs "mimetype" first and stored (method 0, no extra field).
        /// </summary>
        private static byte[] Zip(IEnumerable<Tuple<string, byte[], bool>> entries)
        {
            var output = new MemoryStream();
            var directory = new MemoryStream();
            // BinaryWriter writes little-endian, which is the byte order of zip headers.
            var file = new BinaryWriter(output);
            var central = new BinaryWriter(directory);
            var count = 0;
            var now = DateTime.Now;
            // DOS time keeps seconds halved; for example, 14:30:46 gives (14 << 11) | (30 << 5) |
            // 23 = 29655.
            var time = (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2));
            var date = (ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day);
            foreach (var entry in entries)
            {
                var name = Encoding.ASCII.GetBytes(entry.Item1);
                var content = entry.Item2;
                var packed = content;
                if (!entry.Item3)
                {
                    var buffer = new MemoryStream();
                    // Disposing the DeflateStream flushes its last block, so the buffer is read
                    // only after the using ends; leaveOpen keeps the buffer usable.
                    using (var deflate = new DeflateStream(buffer, CompressionMode.Compress, true))
                        deflate.Write(content, 0, content.Length);
                    packed = buffer.ToArray();
                }
                // The CRC covers the uncompressed bytes and is finished with ~crc when it is
                // written.
                var crc = 0xFFFFFFFF;
                foreach (var b in content)
                    crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);

                // The central directory entry has to record where this local header starts.
                var offset = (uint)output.Position;
                file.Write(0x04034B50u);
                central.Write(0x02014B50u);
                central.Write((ushort)20); // version made by
                // The fields from "version needed" to "extra field length" are identical in the
                // local and central headers, so one loop writes both.
                foreach (var writer in new[] { file, central })
                {
                    writer.Write((ushort)20); // version needed
                    writer.Write((ushort)0); // flags
                    // Method 0 stores the data and method 8 deflates it. All names built here are
                    // ASCII, so the flags stay 0.
                    writer.Write((ushort)(entry.Item3 ? 0 : 8));
                    writer.Write(time);
                    writer.Write(date);
                    writer.Write(~crc);
                    writer.Write(packed.Length);
                    writer.Write(content.Length);
                    writer.Write((ushort)name.Length);
                    writer.Write((ushort)0); // extra field length
                }
                // Ten zero bytes: comment length (2), disk number (2), internal attributes (2) and
                // external attributes (4).
                central.Write(new byte[10]); // comment length, disk, internal and external attributes
                central.Write(offset);
                central.Write(name);
                file.Write(name);
                file.Write(packed);
                count++;
            }

            // The central directory is appended after the last file, and the end record gives its
            // offset and size.
            var start = (uint)output.Position;
            file.Write(directory.ToArray());
            // End-of-central-directory record: two disk numbers written as one 4-byte zero, then
            // the entry count for this disk and in total.
            file.Write(0x06054B50u);
            file.Write(0u); // disk numbers
            file.Write((ushort)count);
            file.Write((ushort)count);
            file.Write((uint)directory.Length);
            file.Write(start);
            file.Write((ushort)0); // comment length
            return output.ToArray();
        }
    }
}
