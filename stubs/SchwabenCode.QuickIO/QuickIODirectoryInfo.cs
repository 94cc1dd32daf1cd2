// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): folder information and file enumeration, over System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SchwabenCode.QuickIO
{
    public class QuickIODirectoryInfo
    {
        public QuickIODirectoryInfo(string fullName)
        {
            FullName = QuickIOPathHelper.Normalize(fullName);
            Name = QuickIOPathHelper.GetName(FullName);
        }

        public QuickIODirectoryInfo(DirectoryInfo info)
            : this(info.FullName)
        {
        }

        public string FullName { get; }

        public string Name { get; }

        public bool Exists => Directory.Exists(FullName);

        /// <summary>
        /// Files of this folder (and of its sub-folders with AllDirectories) whose name matches
        /// the pattern. With SuppressAllExceptions a folder that cannot be read is skipped.
        /// </summary>
        public IEnumerable<QuickIOFileInfo> EnumerateFiles(string pattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly,
            QuickIOEnumerateOptions enumerateOptions = QuickIOEnumerateOptions.None)
        {
            return QuickIOPathHelper.Walk(FullName, pattern, searchOption, enumerateOptions, false)
                .Select(entry => new QuickIOFileInfo(entry.Key));
        }

        public override string ToString() => FullName;
    }
}
