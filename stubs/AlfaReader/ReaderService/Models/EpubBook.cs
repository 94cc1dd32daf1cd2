// Stand-in for AlfaReader (the maker's reader library, not served here): reads EPUB metadata and cover from the OPF package.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace AlfaReader.ReaderService.Models
{
    /// <summary>
    /// EPUB reader: META-INF/container.xml names the OPF package, whose metadata and manifest give
    /// title, authors, description, series and cover.
    /// </summary>
    public class EpubBook : ReaderBook
    {
        private static readonly string[] FontObfuscation =
        {
            "http://www.idpf.org/2008/embedding",
            "http://ns.adobe.com/pdf/enc#RC"
        };

        public EpubBook(string path) : base(path)
        {
        }

        public override void ExtractMetaData()
        {
            using (var zip = ZipFile.OpenRead(FilePath))
            {
                IsDRM = HasDrm(zip);

                var opf = LoadPackage(zip, out _);
                var metadata = Children(opf.Root, "metadata").FirstOrDefault();
                if (metadata == null)
                    return;

                var title = Children(metadata, "title").Select(e => NullIfEmpty(e.Value)).FirstOrDefault(t => t != null);
                if (title != null)
                    DisplayTitle = title;

                var authors = Children(metadata, "creator").Select(e => NullIfEmpty(e.Value)).Where(a => a != null).ToList();
                if (authors.Count > 0)
                    AllAuthors = string.Join(", ", authors);

                Description = Children(metadata, "description").Select(e => NullIfEmpty(e.Value)).FirstOrDefault(d => d != null);

                var metas = Children(metadata, "meta").ToList();
                Series = metas.Where(m => (string)m.Attribute("name") == "calibre:series")
                             .Select(m => NullIfEmpty((string)m.Attribute("content")))
                             .FirstOrDefault(s => s != null)
                         ?? metas.Where(m => (string)m.Attribute("property") == "belongs-to-collection")
                             .Select(m => NullIfEmpty(m.Value))
                             .FirstOrDefault(s => s != null);
            }
        }

        public override void ExtractThumb(int size)
        {
            using (var zip = ZipFile.OpenRead(FilePath))
            {
                var opf = LoadPackage(zip, out var opfFolder);
                var href = FindCoverHref(opf);
                if (href == null)
                    return;

                var entry = FindEntry(zip, ResolveHref(opfFolder, href));
                if (entry == null)
                    return;

                using (var input = entry.Open())
                using (var buffer = new MemoryStream())
                {
                    input.CopyTo(buffer);
                    var extension = Path.GetExtension(entry.Name);
                    SaveThumb(buffer.ToArray(), string.IsNullOrEmpty(extension) ? ".jpg" : extension.ToLowerInvariant());
                }
            }
        }

        private static XDocument LoadPackage(ZipArchive zip, out string opfFolder)
        {
            var container = FindEntry(zip, "META-INF/container.xml")
                            ?? throw new InvalidDataException("META-INF/container.xml is missing.");
            string opfPath;
            using (var stream = container.Open())
            {
                var rootfile = XDocument.Load(stream).Descendants().FirstOrDefault(e => e.Name.LocalName == "rootfile");
                opfPath = (string)rootfile?.Attribute("full-path")
                          ?? throw new InvalidDataException("container.xml names no rootfile.");
            }

            var opfEntry = FindEntry(zip, opfPath) ?? throw new InvalidDataException("Package file " + opfPath + " is missing.");
            var slash = opfPath.LastIndexOf('/');
            opfFolder = slash < 0 ? string.Empty : opfPath.Substring(0, slash + 1);
            using (var stream = opfEntry.Open())
                return XDocument.Load(stream);
        }

        private static string FindCoverHref(XDocument opf)
        {
            var items = opf.Descendants().Where(e => e.Name.LocalName == "item").ToList();

            var coverId = opf.Descendants()
                .Where(e => e.Name.LocalName == "meta" && (string)e.Attribute("name") == "cover")
                .Select(e => (string)e.Attribute("content"))
                .FirstOrDefault();
            var item = coverId == null ? null : items.FirstOrDefault(i => (string)i.Attribute("id") == coverId);

            if (item == null)
                item = items.FirstOrDefault(i => ((string)i.Attribute("properties") ?? string.Empty)
                    .Split(' ').Contains("cover-image"));

            if (item == null)
                item = items.FirstOrDefault(i => IsImage(i) &&
                    (((string)i.Attribute("id") ?? string.Empty).IndexOf("cover", StringComparison.OrdinalIgnoreCase) >= 0 ||
                     ((string)i.Attribute("href") ?? string.Empty).IndexOf("cover", StringComparison.OrdinalIgnoreCase) >= 0));

            return (string)item?.Attribute("href");
        }

        private static bool IsImage(XElement item)
        {
            var mediaType = (string)item.Attribute("media-type") ?? string.Empty;
            if (mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                return true;
            var extension = Path.GetExtension((string)item.Attribute("href") ?? string.Empty).ToLowerInvariant();
            return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif" || extension == ".bmp";
        }

        /// <summary>
        /// Joins a manifest href (URL-encoded, relative to the OPF) to the OPF folder, resolving "." and "..".
        /// </summary>
        private static string ResolveHref(string folder, string href)
        {
            var hash = href.IndexOf('#');
            if (hash >= 0)
                href = href.Substring(0, hash);

            var parts = (folder + Uri.UnescapeDataString(href)).Split('/').ToList();
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i] == "." || parts[i].Length == 0)
                    parts.RemoveAt(i--);
                else if (parts[i] == "..")
                {
                    parts.RemoveAt(i--);
                    if (i >= 0)
                        parts.RemoveAt(i--);
                }
            }
            return string.Join("/", parts);
        }

        private static ZipArchiveEntry FindEntry(ZipArchive zip, string name)
        {
            return zip.GetEntry(name)
                   ?? zip.Entries.FirstOrDefault(e => string.Equals(e.FullName.Replace('\\', '/'), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A rights.xml, or an encryption.xml that encrypts more than obfuscated fonts, means DRM.
        /// </summary>
        private static bool HasDrm(ZipArchive zip)
        {
            if (FindEntry(zip, "META-INF/rights.xml") != null)
                return true;

            var encryption = FindEntry(zip, "META-INF/encryption.xml");
            if (encryption == null)
                return false;

            using (var stream = encryption.Open())
            {
                return XDocument.Load(stream).Descendants()
                    .Where(e => e.Name.LocalName == "EncryptionMethod")
                    .Any(e => !FontObfuscation.Contains((string)e.Attribute("Algorithm")));
            }
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }
    }
}
