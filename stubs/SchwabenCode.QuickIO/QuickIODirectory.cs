// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): static folder operations, over System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SchwabenCode.QuickIO
{
    public static class QuickIODirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static void Delete(string path, bool recursive = false)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Copies everything inside the source folder, sub-folders included, into the target
        /// folder (created when missing). An existing file is replaced only with overwrite.
        /// </summary>
        public static void Copy(string sourceDirectoryName, string targetDirectoryName, bool overwrite = false)
        {
            var source = QuickIOPathHelper.Normalize(sourceDirectoryName);
            var target = QuickIOPathHelper.Normalize(targetDirectoryName);
            Directory.CreateDirectory(target);
            foreach (var entry in QuickIOPathHelper.Walk(source, "*", SearchOption.AllDirectories, QuickIOEnumerateOptions.None, true))
            {
                var destination = Path.Combine(target, entry.Key.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                if (entry.Value == QuickIOFileSystemEntryType.Directory)
                {
                    Directory.CreateDirectory(destination);
                }
                else
                {
                    File.Copy(entry.Key, destination, overwrite);
                }
            }
        }

        /// <summary>
        /// Folders and files below <paramref name="path"/> whose name matches the pattern. With
        /// SuppressAllExceptions a folder that cannot be read is skipped.
        /// </summary>
        public static IEnumerable<KeyValuePair<QuickIOPathInfo, QuickIOFileSystemEntryType>> EnumerateFileSystemEntries(string path, string pattern = "*",
            SearchOption searchOption = SearchOption.TopDirectoryOnly, QuickIOEnumerateOptions enumerateOptions = QuickIOEnumerateOptions.None)
        {
            return QuickIOPathHelper.Walk(path, pattern, searchOption, enumerateOptions, true)
                .Select(entry => new KeyValuePair<QuickIOPathInfo, QuickIOFileSystemEntryType>(new QuickIOPathInfo(entry.Key), entry.Value));
        }
    }
}
