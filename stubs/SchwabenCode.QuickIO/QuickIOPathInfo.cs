// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): a path and its parents, over System.IO.
using System.IO;

namespace SchwabenCode.QuickIO
{
    /// <summary>A file or folder path; <see cref="Parent"/> walks up to the root, whose parent is null.</summary>
    public class QuickIOPathInfo
    {
        public QuickIOPathInfo(string fullName)
        {
            FullName = QuickIOPathHelper.Normalize(fullName);
            Name = QuickIOPathHelper.GetName(FullName);
        }

        public string FullName { get; }

        public string Name { get; }

        public QuickIOPathInfo Parent
        {
            get
            {
                var parent = QuickIOPathHelper.GetParent(FullName);
                return parent == null ? null : new QuickIOPathInfo(parent);
            }
        }

        /// <summary>True when a file or folder is at this path.</summary>
        public bool Exists => File.Exists(FullName) || Directory.Exists(FullName);

        public override string ToString() => FullName;
    }
}
