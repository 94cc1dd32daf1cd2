/*
 * Checks the book scanner and the MOBI-to-EPUB converter against small files that Maker builds in
 * memory. Each test opens a TestLibrary scope and writes its bytes into
 * IOHelper.KindlianBookDirectory. It then either scans the file through the IScanService from
 * Caliburn.Micro's IoC or converts it with MobiBookFormatConverter and reopens the result as a
 * ZIP. A scan must give the metadata, the size and a cover copied byte for byte into
 * IOHelper.KindlianImageDirectory. A conversion must either leave a valid EPUB beside the MOBI or
 * log why it refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Caliburn.Micro;
using Kindlian.FormatConverters;
using Kindlian.Helpers;
using Kindlian.Services;
using Xunit;

#pragma warning disable xUnit1031 // ConvertAsync(...).Result, as AddBooksTask reads it

namespace Kindlian.Tests
{
    [Trait("Category", "Database")]
    public class BookScanTests
    {
        // about 6 KB of UTF-8 with markup: two text records, Cyrillic letters across the record boundary
        private static readonly string Html = string.Concat(Enumerable.Range(1, 150).Select(i => "<p>Глава " + i + ": Tom &amp; Jerry<br></p>"));
        /// <summary>
        /// This is the expected body text of the converted book: Html with its tags dropped and
        /// &amp;amp; read back as &amp;, so nothing separates one chapter from the next.
        /// </summary>
        private static readonly string Plain = string.Concat(Enumerable.Range(1, 150).Select(i => "Глава " + i + ": Tom & Jerry"));

        private static string Write(string name, byte[] content)
        {
            var path = Path.Combine(IOHelper.KindlianBookDirectory, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// The scan service is resolved from Caliburn.Micro's IoC on every call, so the test uses
        /// whatever is registered while it runs.
        /// </summary>
        private static Domain.Book Scan(string path) => IoC.Get<IScanService>().ScanFile(path);

        private static byte[] Read(ZipArchiveEntry entry)
        {
            using (var stream = entry.Open())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        [Fact]
        public void AnEpubGivesItsPackageMetadataAndCover()
        {
            using (new TestLibrary())
            {
                // The book has two authors and a description with an ampersand, which Maker
                // escapes in the package file, so the scan must join the creators and unescape the
                // text.
                var path = Write("b.epub", Maker.Epub("Dune", new[] { "Frank Herbert", "Brian Herbert" }, "Sand & spice", "Dune Chronicles"));

                var book = Scan(path);

                Assert.Equal("Dune", book.Title);
                Assert.Equal("Frank Herbert, Brian Herbert", book.Author);
                Assert.Equal("Sand & spice", book.Description);
                Assert.Equal("Dune Chronicles", book.Series);
                Assert.Equal((ulong)new FileInfo(path).Length, book.Size);
                Assert.Equal(IOHelper.KindlianImageDirectory, Path.GetDirectoryName(book.CoverPath));
                Assert.Equal(Maker.Jpeg, File.ReadAllBytes(book.CoverPath));
            }
        }

        [Fact]
        public void AMobiGivesItsExthMetadataAndCover()
        {
            using (new TestLibrary())
            {
                // Compression 2 with a cover gives about 6 KB of text in two PalmDOC records, then
                // the cover record that EXTH 201 points to.
                var book = Scan(Write("b.mobi", Maker.Mobi("Солярис", "Stanisław Lem", "Ocean", Html, true, 2)));

                Assert.Equal("Солярис", book.Title);
                Assert.Equal("Stanisław Lem", book.Author);
                Assert.Equal("Ocean", book.Description);
                Assert.False(book.IsDRM);
                Assert.Equal(IOHelper.KindlianImageDirectory, Path.GetDirectoryName(book.CoverPath));
                Assert.Equal(Maker.Jpeg, File.ReadAllBytes(book.CoverPath));
            }
        }

        [Fact]
        public void OtherOrBrokenFilesAreNamedByTheirFileName()
        {
            using (new TestLibrary())
            {
                // The content "%PDF-1.4 ..." is 12 ASCII bytes, which is where the expected size
                // of 12 comes from; the title comes from the file name without its extension.
                var pdf = Scan(Write("The Road.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 ...")));
                // A hundred zero bytes hold no MOBI header, yet the scan still returns a book,
                // named after the file.
                var broken = Scan(Write("Broken.mobi", new byte[100]));

                Assert.Equal("The Road", pdf.Title);
                Assert.Equal("", pdf.Author);
                Assert.Null(pdf.CoverPath);
                Assert.Equal(12UL, pdf.Size);
                Assert.Equal("Broken", broken.Title);
            }
        }

        [Fact]
        public void APalmDocMobiBecomesAValidEpubBesideIt()
        {
            using (new TestLibrary())
            {
                var path = Write("b.mobi", Maker.Mobi("Солярис", "Stanisław Lem", "Ocean", Html, true, 2));
                var converter = new MobiBookFormatConverter();

                var epub = converter.ConvertAsync(path).Result;

                Assert.Equal("", converter.Log.ToString());
                Assert.Equal(Path.ChangeExtension(path, ".epub"), epub);
                var bytes = File.ReadAllBytes(epub);
                // 0x04034B50 is the ZIP local file header signature. The checks that follow
                // require the first entry to be stored uncompressed and to have no extra field. It
                // must also be named mimetype (8 bytes from offset 30) and hold
                // application/epub+zip (the next 20 bytes), as the EPUB container rules demand.
                Assert.Equal(0x04034B50, BitConverter.ToInt32(bytes, 0));
                Assert.Equal(0, BitConverter.ToInt16(bytes, 8)); // stored
                Assert.Equal(0, BitConverter.ToInt16(bytes, 28)); // no extra field
                Assert.Equal("mimetypeapplication/epub+zip", Encoding.ASCII.GetString(bytes, 30, 28));
                using (var zip = ZipFile.OpenRead(epub))
                {
                    // The book has exactly one XHTML entry, and its body must equal Plain; a
                    // Cyrillic letter that is lost or doubled where the 4096-byte text records
                    // meet makes this fail.
                    var xhtml = XDocument.Load(new MemoryStream(Read(zip.Entries.Single(e => e.FullName.EndsWith(".xhtml")))));
                    var body = xhtml.Root.Elements().Single(e => e.Name.LocalName == "body");
                    Assert.Equal(Plain, body.Value);
                    var src = (string)body.Descendants().Single(e => e.Name.LocalName == "img").Attribute("src");
                    Assert.Equal(Maker.Jpeg, Read(zip.GetEntry("OEBPS/" + src)));
                }
                var scanned = Scan(epub);
                Assert.Equal("Солярис", scanned.Title);
                Assert.Equal("Stanisław Lem", scanned.Author);
                Assert.NotNull(scanned.CoverPath);
            }
        }

        [Fact]
        public void AHuffCdicMobiIsRefusedWithTheReasonInTheLog()
        {
            using (new TestLibrary())
            {
                var path = Write("h.mobi", Maker.Mobi("Huff", "A", "B", Html, false, 17480));
                var converter = new MobiBookFormatConverter();

                var epub = converter.ConvertAsync(path).Result;

                // A refusal gives a null path and a log naming both the file and the compression,
                // and leaves no EPUB beside the MOBI.
                Assert.Null(epub);
                Assert.Contains("h.mobi", converter.Log.ToString());
                Assert.Contains("HUFF/CDIC", converter.Log.ToString());
                Assert.False(File.Exists(Path.ChangeExtension(path, ".epub")));
            }
        }

        /// <summary>Trimmed from the notes' MobiMaker: small MOBI (PalmDB) and EPUB files in memory.</summary>
        private static class Maker
        {
            public static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 0xFF, 0xD9 };

            private static readonly Encoding Utf8 = new UTF8Encoding(false);

            /// <summary>
            /// Record 0 (PalmDOC, MOBI and EXTH headers), 4096-byte text records (compression 1 stored, 2 PalmDOC,
            /// 17480 HUFF/CDIC: only flagged) ending in the trailing entries of extra-data flags 3, the cover, EOF.
            /// </summary>
            public static byte[] Mobi(string title, string author, string description, string text, bool cover, int compression)
            {
                var html = Utf8.GetBytes("<html><head><guide></guide></head><body>" + text +
                    (cover ? "<mbp:pagebreak/><p><img recindex=\"00001\" /></p>" : "") + "</body></html>");
                // Slot 0 stays null until record 0 is built below, because its header needs the
                // text record count and the text length.
                var records = new List<byte[]> { null };
                for (var start = 0; start < html.Length; start += 4096)
                {
                    var chunk = html.Skip(start).Take(4096).ToArray();
                    // Up to three bytes of the form 10xxxxxx at the start of the next chunk are
                    // the rest of a UTF-8 character cut by the boundary. They are repeated after
                    // this record's text so a reader can finish that character, while the next
                    // chunk still begins with them.
                    var overlap = html.Skip(start + 4096).Take(3).TakeWhile(b => (b & 0xC0) == 0x80).ToArray();
                    // Only compression 2 compresses, so 1 and 17480 keep the chunk as it is. The
                    // record then ends with the overlap, a byte holding its length and two fixed
                    // bytes: the trailing entries that extra-data flags 3 announces.
                    records.Add((compression == 2 ? PalmDoc(chunk) : chunk).Concat(overlap)
                        .Concat(new byte[] { (byte)overlap.Length, 0x3F, 0x82 }).ToArray());
                }
                var textRecords = records.Count - 1;
                if (cover)
                    records.Add(Jpeg);
                // The fixed EOF record comes last, after the cover if there is one. With the test
                // text that makes five records: record 0, two text records, the cover and EOF.
                records.Add(new byte[] { 0xE9, 0x8E, 0x0D, 0x0A });

                var exth = new List<byte>();
                void Exth(int type, byte[] value) => exth.AddRange(BE32(type).Concat(BE32(value.Length + 8)).Concat(value));
                Exth(100, Utf8.GetBytes(author));
                Exth(103, Utf8.GetBytes(description));
                Exth(503, Utf8.GetBytes(title));
                // Cover offset 0 counts from the first image record, which is set at header offset
                // 108.
                if (cover)
                    Exth(201, BE32(0));
                // The block length adds 12 for the EXTH tag, the length field and the count field.
                // The count is the number of entries written: 4 with a cover, 3 without.
                var exthBlock = Encoding.ASCII.GetBytes("EXTH").Concat(BE32(exth.Count + 12)).Concat(BE32(cover ? 4 : 3)).Concat(exth);

                // The header is 16 bytes of PalmDOC header followed by a 0xE8-byte MOBI header.
                // Every 4-byte field from offset 40 starts as -1, with all bits set, so any field
                // the table below leaves alone reads as that.
                var header = new byte[16 + 0xE8];
                for (var at = 40; at < header.Length; at += 4)
                    Put(header, at, -1, 4);
                // The MOBI header starts at offset 16, and every offset in the table below also
                // counts from the start of record 0. With two text records and a cover, the first
                // image field at 108 becomes 3 and the last content record at 0xC2 becomes 2.
                Encoding.ASCII.GetBytes("MOBI").CopyTo(header, 16);
                // compression, text length, records, record size; MOBI length, book, UTF-8, version 6; no full name;
                // first image; no HUFF records; EXTH; first and last content record; extra-data flags
                foreach (var (at, value, size) in new[] { (0, compression, 2), (4, html.Length, 4), (8, textRecords, 2), (10, 4096, 2),
                    (20, 0xE8, 4), (24, 2, 4), (28, 65001, 4), (36, 6, 4), (84, 0, 8), (108, cover ? textRecords + 1 : -1, 4),
                    (112, 0, 8), (128, 0x50, 4), (0xC0, 1, 2), (0xC2, textRecords, 2), (0xF0, 3, 4) })
                    Put(header, at, value, size);
                records[0] = header.Concat(exthBlock).ToArray();

                var file = new List<byte>(new byte[60]);
                file.AddRange(Encoding.ASCII.GetBytes("BOOKMOBI").Concat(BE32(records.Count * 2)).Concat(BE32(0)));
                file.AddRange(new[] { (byte)(records.Count >> 8), (byte)records.Count });
                // Record data starts after the 78-byte PalmDB header, 8 list bytes per record and
                // 2 gap bytes. With five records the first offset is 78 + 40 + 2 = 120, and each
                // later record starts where the one before it ends.
                var offset = 78 + records.Count * 8 + 2;
                for (var i = 0; i < records.Count; offset += records[i++].Length)
                    file.AddRange(BE32(offset).Concat(BE32(i * 2)));
                return file.Concat(new byte[2]).Concat(records.SelectMany(r => r)).ToArray();
            }

            /// <summary>PalmDOC LZ77: back-references of 3..10 bytes, "space + char" bytes, literals, 1-byte runs.</summary>
            private static byte[] PalmDoc(byte[] input)
            {
                var output = new List<byte>();
                for (var i = 0; i < input.Length;)
                {
                    int best = 0, distance = 0;
                    // This is a greedy search of the last 2047 bytes for the longest match of up
                    // to 10 bytes. A match may run past i into the bytes it copies, which LZ77
                    // decoding handles because each byte is written before it is read again.
                    for (var j = Math.Max(0, i - 2047); j < i; j++)
                    {
                        var length = 0;
                        while (length < 10 && i + length < input.Length && input[j + length] == input[i + length])
                            length++;
                        if (length > best)
                        {
                            best = length;
                            distance = i - j;
                        }
                    }
                    // The pair sets the top bit, puts the distance shifted left by 3 and puts the
                    // length minus 3 in the low 3 bits. For example, a 5-byte match 100 back gives
                    // 0x8000 | 800 | 2 = 0x8322. The pair is used only when best is at least 3.
                    var pair = 0x8000 | (distance << 3) | (best - 3);
                    if (best >= 3)
                        output.AddRange(new[] { (byte)(pair >> 8), (byte)pair });
                    else if (input[i] == 0x20 && i + 1 < input.Length && input[i + 1] >= 0x40 && input[i + 1] <= 0x7F)
                        output.Add((byte)(input[++i] ^ 0x80));
                    else if (input[i] == 0 || (input[i] >= 9 && input[i] <= 0x7F))
                        output.Add(input[i]);
                    else
                        output.AddRange(new byte[] { 1, input[i] });
                    // A pair consumes the matched bytes, the space-plus-char form consumes two
                    // bytes because i was already advanced once, and literals and runs consume
                    // one. Bytes 1 to 8 and 0x80 and up get a 1 prefix, so a UTF-8 lead byte 0xD0
                    // becomes 01 D0.
                    i += best >= 3 ? best : 1;
                }
                return output.ToArray();
            }

            /// <summary>EPUB 2: container.xml, OEBPS/content.opf (metadata, calibre:series, cover meta), the cover.</summary>
            public static byte[] Epub(string title, string[] authors, string description, string series)
            {
                Func<string, string> x = System.Security.SecurityElement.Escape;
                // The cover meta names manifest item c, whose href is relative to the OPF in
                // OEBPS, so it resolves to the OEBPS/images/cover.jpg entry added below.
                var opf = "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>" + x(title) + "</dc:title>" + string.Concat(authors.Select(a => "<dc:creator>" + x(a) + "</dc:creator>")) +
                    "<dc:description>" + x(description) + "</dc:description><meta name=\"calibre:series\" content=\"" + x(series) + "\"/>" +
                    "<meta name=\"cover\" content=\"c\"/></metadata><manifest><item id=\"c\" href=\"images/cover.jpg\" media-type=\"image/jpeg\"/>" +
                    "</manifest></package>";
                using (var stream = new MemoryStream())
                {
                    // leaveOpen keeps the stream usable after the archive is disposed, which is
                    // when the archive finishes writing, so ToArray must come after this block.
                    using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    {
                        void Add(string name, byte[] content)
                        {
                            using (var s = zip.CreateEntry(name).Open())
                                s.Write(content, 0, content.Length);
                        }
                        Add("mimetype", Encoding.ASCII.GetBytes("application/epub+zip"));
                        Add("META-INF/container.xml", Utf8.GetBytes("<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                            "<rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>"));
                        Add("OEBPS/content.opf", Utf8.GetBytes(opf));
                        Add("OEBPS/images/cover.jpg", Jpeg);
                    }
                    return stream.ToArray();
                }
            }

            private static byte[] BE32(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

            /// <summary>
            /// Writes value big-endian into size bytes starting at offset at and drops any higher
            /// bytes, so -1 fills them all with 0xFF.
            /// </summary>
            private static void Put(byte[] data, int at, long value, int size)
            {
                for (var i = size - 1; i >= 0; i--, value >>= 8)
                    data[at + i] = (byte)value;
            }
        }
    }
}
