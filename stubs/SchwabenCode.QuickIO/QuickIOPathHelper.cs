// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): internal path and folder-walk helpers over System.IO.
using System;
using System.Collections.Generic;
using System.IO;

namespace SchwabenCode.QuickIO
{
    internal static class QuickIOPathHelper
    {
        private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>Full path as Path.GetFullPath gives it, without a trailing separator (except at a root).</summary>
        public static string Normalize(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            var full = Path.GetFullPath(path);
            var root = Path.GetPathRoot(full);
            if (full.Length > root.Length)
            {
                full = full.TrimEnd(Separators);
            }
            return full;
        }

        /// <summary>Last segment of a normalised path; a root is its own name.</summary>
        public static string GetName(string fullName)
        {
            var name = Path.GetFileName(fullName);
            return string.IsNullOrEmpty(name) ? fullName : name;
        }

        /// <summary>Parent folder of a normalised path, or null at a root.</summary>
        public static string GetParent(string fullName)
        {
            return Path.GetDirectoryName(fullName);
        }

        /// <summary>
        /// Walks a folder one level at a time, so that an unreadable folder can be skipped
        /// (SuppressAllExceptions) without stopping the walk. Directories are listed before files
        /// at each level. "*.*" is taken as "*" (every name, with or without a dot), as on Windows.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, QuickIOFileSystemEntryType>> Walk(string path, string pattern,
            SearchOption searchOption, QuickIOEnumerateOptions enumerateOptions, bool includeDirectories)
        {
            var root = Normalize(path);
            if (string.IsNullOrEmpty(pattern) || pattern == "*.*")
            {
                pattern = "*";
            }
            bool suppress = enumerateOptions == QuickIOEnumerateOptions.SuppressAllExceptions;
            if (!Directory.Exists(root))
            {
                if (suppress)
                {
                    yield break;
                }
                throw new DirectoryNotFoundException("Directory not found: " + root);
            }

            var pending = new Stack<string>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                string[] directories = null;
                string[] files = null;
                string[] subFolders = null;
                try
                {
                    directories = includeDirectories ? Directory.GetDirectories(folder, pattern) : new string[0];
                    files = Directory.GetFiles(folder, pattern);
                    subFolders = searchOption == SearchOption.AllDirectories ? Directory.GetDirectories(folder) : new string[0];
                }
                catch (Exception) when (suppress)
                {
                    continue;
                }

                foreach (var directory in directories)
                {
                    yield return new KeyValuePair<string, QuickIOFileSystemEntryType>(directory, QuickIOFileSystemEntryType.Directory);
                }
                foreach (var file in files)
                {
                    yield return new KeyValuePair<string, QuickIOFileSystemEntryType>(file, QuickIOFileSystemEntryType.File);
                }
                // Pushed in reverse so that sub-folders are visited in name order.
                for (int i = subFolders.Length - 1; i >= 0; i--)
                {
                    pending.Push(subFolders[i]);
                }
            }
        }
    }
}
