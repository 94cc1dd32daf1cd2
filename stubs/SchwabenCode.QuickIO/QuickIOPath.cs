// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): path helpers, over System.IO.
using System.IO;

namespace SchwabenCode.QuickIO
{
    public static class QuickIOPath
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>True when a file or a folder is at the path.</summary>
        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>Last segment of the path, also for a folder path ending with a separator.</summary>
        public static string GetName(string path)
        {
            return QuickIOPathHelper.GetName(QuickIOPathHelper.Normalize(path));
        }
    }
}
