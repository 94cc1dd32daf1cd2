/*
 * Gathers the file-system helpers for the book library: a multi-select file dialog filtered to
 * book extensions, turning drag-and-drop data into file paths, recursive discovery of book files
 * under a folder, loading of embedded images, and the application's data and library folders. The
 * extension lists feed both the dialog filter and the folder scan. Each folder property creates
 * its directory on every read if it is absent, so callers get a path that exists.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Kindlian.Properties;
using SchwabenCode.QuickIO;


namespace Kindlian.Helpers
{
    public static class IOHelper
    {
        /// <summary>
        /// Returns every picked path, or an empty array when the dialog is closed or cancelled,
        /// since ShowDialog yields a nullable bool.
        /// </summary>
        public static string[] OpenFileDialog()
        {
            var oDialog = new OpenFileDialog()
            {
                Filter = KindleFileFilter,
                AddExtension = true,
                CheckFileExists = true,
                Multiselect = true
            };
            var result = oDialog.ShowDialog();
            if (result != true)
                return new string[] { };
            return oDialog.FileNames;

        }

        public const string TxtExtension = ".txt";

        public const string PdfExtension = ".pdf";

        public static readonly List<string>
            OtherFileExtensions = new List<string> { ".pdf", ".epub", ".doc" };

        public static readonly List<string>
            MobiFileExtensions = new List<string>
                {".mobi", ".prc", ".azw", ".azw1", ".azw3", ".azw4", ".pmlz", ".htmlz", ".unknown_binary"};

        /// <summary>
        /// Built from the two lists above during static initialization, so those fields must stay
        /// declared before this one or they would still be null here; KindleFileFilter below
        /// depends on this one in the same way.
        /// </summary>
        public static readonly List<string>
            KindlleFileExtensions = MobiFileExtensions.Concat(OtherFileExtensions).ToList();

        /// <summary>
        /// The patterns are joined with semicolons, e.g. "*.mobi;*.prc;...;*.doc", and paired with a
        /// caption as the dialog expects.
        /// </summary>
        public static readonly string
            KindleFileFilter =
                "Файлы книг|" + KindlleFileExtensions.Select(e => "*" + e).Aggregate((prev, current) => prev + ";" + current)
                    .Replace("____", "*") + "|Все файлы|*.*";

        public static readonly string
            ImageFilter =
                "Картинки (*.bmp, *.gif, *.jpg, *.png, *.tif)|*.bmp;*.gif;*.ico;*.jpg;*.jpeg;*.png;*.tif;*.tiff|Все файлы|*.*";

        /// <summary>
        /// Returns an empty list for null input, and null when the data is not an IDataObject or
        /// holds no file drop, so callers must handle both. Dropped folders are expanded
        /// recursively to the full paths of the files inside them, and other entries are passed
        /// through as given.
        /// </summary>
        public static List<string> GetFilesFromDropData(this object args)
        {
            if (args == null)
            {
                return new List<string> { };
            }
            if (args is IDataObject obj)
            {
                if (obj.GetDataPresent(DataFormats.FileDrop, true))
                {
                    var files = new List<string>();
                    if (obj.GetData(DataFormats.FileDrop, true) is string[] dataFiles)
                    {
                        foreach (var dataFile in dataFiles)
                        {
                            if (Directory.Exists(dataFile))
                            {
                                var pathInfos =
                                    QuickIODirectory.EnumerateFileSystemEntries(dataFile, "*.*",
                                        SearchOption.AllDirectories).Where(f => f.Value == QuickIOFileSystemEntryType.File).Select(f => f.Key.FullName);
                                files.AddRange(pathInfos);
                            }
                            else
                                files.Add(dataFile);
                        }
                    }
                    return files;
                }
            }
            return null;
        }
        /// <summary>
        /// Scans dir, recursively unless SearchOption has been changed, for files whose extension
        /// is in KindlleFileExtensions. It skips thumbnail.jpeg and thumbnail.jpg and any file with
        /// an ancestor folder ending in .sdr. For example, Books/Dune.sdr/x.mobi is left out while
        /// Books/Dune.mobi is kept.
        /// </summary>
        public static List<QuickIOFileInfo> GetKindleFiles(QuickIODirectoryInfo dir)
        {
            List<QuickIOFileInfo> files = new List<QuickIOFileInfo>();
            // The extension lookup ignores case, so "Book.MOBI" matches ".mobi".
            foreach (var file in
                dir.EnumerateFiles("*.*", SearchOption, QuickIOEnumerateOptions.None)
                    .Where(f => KindlleFileExtensions.Contains(Path.GetExtension(f.FullName), StringComparer.OrdinalIgnoreCase))
                    .Where(f => !string.Equals(f.Name, "thumbnail.jpeg", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(f.Name, "thumbnail.jpg", StringComparison.OrdinalIgnoreCase)))
            {
                bool flag = false;
                CheckDirName(file.Parent, ref flag);
                if (!flag)
                {
                    files.Add(file);
                }
            }
            return files;
        }
        /// <summary>
        /// Walks from path up through each parent until null and sets flag once any name ends with
        /// .sdr; the suffix check is case-sensitive, and flag is never reset to false.
        /// </summary>
        private static void CheckDirName(QuickIOPathInfo path, ref bool flag)
        {
            if (path == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(path.Name) && path.Name.EndsWith(".sdr"))
            {
                flag = true;
            }
            CheckDirName(path.Parent, ref flag);
        }
        /// <summary>
        /// Copies the resource at the absolute URI path into a byte array and returns null if any
        /// step throws.
        /// </summary>
        public static byte[] GetImageFromResources(string path)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    GetResourceStream(path).CopyTo(stream);
                    return stream.ToArray();
                }
            }
            catch (Exception)
            {
                //ignored
            }
            return null;
        }
        /// <summary>
        /// Kept apart from GetImageFromResources so that where WPF is missing (Mono) the failure
        /// to load it is caught there too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Stream GetResourceStream(string path)
        {
            return Application.GetResourceStream(new Uri(path, UriKind.Absolute)).Stream;
        }
        #region Directories

        /// <summary>
        /// The folder sits under the user's roaming application data; Directory.CreateDirectory
        /// also creates any missing parent folders.
        /// </summary>
        public static string KindlianDirectory
        {
            get
            {
                string path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Kindlian");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string KindlianImageDirectory
        {
            get
            {
                // LibraryPath comes from user settings, so this location follows whatever path is
                // set at the time of each read.
                string path = Path.Combine(Settings.Default.LibraryPath, "LibraryImages");
                
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string KindlianBookDirectory
        {
            get
            {
                string path = Path.Combine(Settings.Default.LibraryPath, "LibraryBooks");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Mutable and shared by every GetKindleFiles call; setting it to TopDirectoryOnly limits
        /// scans to the given folder.
        /// </summary>
        public static SearchOption SearchOption = SearchOption.AllDirectories;
        /// <summary>
        /// Evaluated during static initialization, which reads KindlianDirectory and so creates
        /// that folder when the type is initialized.
        /// </summary>
        public static String LICENSE_PATH = Path.Combine(KindlianDirectory, "open.lic");

        public static readonly string KindleGenPath =
            System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"kindlegen\");

        public static readonly string OPDSPath = Path.Combine(KindlianDirectory, "OPDS");

        #endregion
    }
}
