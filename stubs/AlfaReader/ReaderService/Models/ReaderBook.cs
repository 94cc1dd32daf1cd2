// Stand-in for AlfaReader (the maker's reader library, not served here): the book object BookFactory returns.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlfaReader.ReaderService.Models
{
    /// <summary>
    /// A book file with the metadata the readers extract. Used as is for formats without a reader:
    /// then the title is the file name and there is no cover.
    /// </summary>
    public class ReaderBook
    {
        public ReaderBook(string path)
        {
            FilePath = path;
            DisplayTitle = Path.GetFileNameWithoutExtension(path);
        }

        public string FilePath { get; }

        public string DisplayTitle { get; protected set; }

        /// <summary>
        /// The authors joined with ", "; the empty string when there are none.
        /// </summary>
        public string AllAuthors { get; protected set; } = string.Empty;

        public string Description { get; protected set; }

        public string Series { get; protected set; }

        /// <summary>
        /// Full path of the cover image saved by ExtractThumb, null when there is none.
        /// </summary>
        public string SmallImage { get; protected set; }

        public bool IsDRM { get; protected set; }

        public virtual void ExtractMetaData()
        {
            // A file of another kind has no metadata to read: the file name stays its title.
        }

        /// <summary>
        /// Saves the cover into BookFactory.ThumbnailFolder. The image is stored as found in the book;
        /// <paramref name="size"/> is accepted for the caller's sake but no resizing is done.
        /// </summary>
        public virtual void ExtractThumb(int size)
        {
            // A file of another kind has no cover: SmallImage stays null.
        }

        /// <summary>
        /// Writes the cover bytes as "name_hash.ext" and remembers the path in SmallImage.
        /// </summary>
        protected void SaveThumb(byte[] image, string extension)
        {
            if (image == null || image.Length == 0)
                return;

            var name = Path.GetFileNameWithoutExtension(FilePath) + "_" + PathHash() + extension;
            var target = Path.Combine(BookFactory.GetThumbnailFolder(), name);
            File.WriteAllBytes(target, image);
            SmallImage = target;
        }

        private string PathHash()
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(FilePath).ToLowerInvariant()));
                return BitConverter.ToString(hash, 0, 4).Replace("-", "").ToLowerInvariant();
            }
        }

        protected static string NullIfEmpty(string value)
        {
            value = value?.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
