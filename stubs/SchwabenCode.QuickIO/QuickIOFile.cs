// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): static file operations, over System.IO.
using System.IO;
using System.Threading.Tasks;

namespace SchwabenCode.QuickIO
{
    public static class QuickIOFile
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>Deletes the file; a missing file is no error.</summary>
        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static Task DeleteAsync(string path)
        {
            return Task.Run(() => Delete(path));
        }

        /// <summary>
        /// Copies the file into the target folder (created when missing), under its own name or
        /// under <paramref name="newFileName"/>.
        /// </summary>
        public static void CopyToDirectory(string sourceFileName, string targetDirectory, string newFileName = null, bool overwrite = false)
        {
            Directory.CreateDirectory(targetDirectory);
            var name = string.IsNullOrEmpty(newFileName) ? Path.GetFileName(sourceFileName) : newFileName;
            File.Copy(sourceFileName, Path.Combine(targetDirectory, name), overwrite);
        }
    }
}
