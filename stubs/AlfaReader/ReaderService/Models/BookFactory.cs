// Stand-in for AlfaReader (the maker's reader library, not served here): BookFactory picks a book reader by file extension.
using System;
using System.IO;

namespace AlfaReader.ReaderService.Models
{
    /// <summary>
    /// Creates the reader for a book file: EPUB, MOBI/AZW (PalmDB) or a plain book that only knows its file name.
    /// </summary>
    public static class BookFactory
    {
        /// <summary>
        /// Gives the folder where ExtractThumb saves covers; when null (or when it yields nothing) the temp folder is used.
        /// </summary>
        public static Func<string> ThumbnailFolder { get; set; }

        public static ReaderBook CreateBook(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            switch ((Path.GetExtension(path) ?? string.Empty).ToLowerInvariant())
            {
                case ".epub":
                    return new EpubBook(path);
                case ".mobi":
                case ".azw":
                case ".azw1":
                case ".azw3":
                case ".azw4":
                case ".prc":
                    return new MobiBook(path);
                default:
                    return new ReaderBook(path);
            }
        }

        internal static string GetThumbnailFolder()
        {
            var folder = ThumbnailFolder?.Invoke();
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetTempPath();
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
