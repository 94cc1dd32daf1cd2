// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): file information, over System.IO.
using System.IO;

namespace SchwabenCode.QuickIO
{
    /// <summary>
    /// A file path with its size and parents. Exists and Length are read from the disk on each
    /// access; Length throws FileNotFoundException when there is no file.
    /// </summary>
    public class QuickIOFileInfo
    {
        public QuickIOFileInfo(string fullName)
        {
            FullName = QuickIOPathHelper.Normalize(fullName);
            Name = QuickIOPathHelper.GetName(FullName);
        }

        public QuickIOFileInfo(FileInfo fileInfo)
            : this(fileInfo.FullName)
        {
        }

        public string FullName { get; }

        public string Name { get; }

        public bool Exists => File.Exists(FullName);

        /// <summary>Size of the file in bytes.</summary>
        public ulong Length => (ulong)new FileInfo(FullName).Length;

        public string ParentFullName => QuickIOPathHelper.GetParent(FullName);

        public QuickIOPathInfo Parent
        {
            get
            {
                var parent = ParentFullName;
                return parent == null ? null : new QuickIOPathInfo(parent);
            }
        }

        public override string ToString() => FullName;
    }
}
