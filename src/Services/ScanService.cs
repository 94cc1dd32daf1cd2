/*
 * Turns e-book files into Book records, builds path-based hash identifiers, and copies book
 * folders into the library directory. ScanFile reads a file through BookFactory and maps its
 * metadata onto a Domain.Book. Copy runs a QuickIO directory transfer, and for each finished file
 * it publishes a ScanMessage with that file's target path on the UI thread. The CopyKfx methods
 * copy the ".sdr" folder that sits beside a book file. The static separator and documents-path
 * fields are shared by the hashing methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using AlfaReader.Core;
using AlfaReader.ReaderService.Models;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Domain;
using Kindlian.Helpers;

using SchwabenCode.QuickIO;
using SchwabenCode.QuickIO.Transfer;
using SchwabenCode.QuickIO.Transfer.Events;

namespace Kindlian.Services
{
    public class ScanService : IScanService
    {
        public IList<string> CopiedFiles { get; set; }

        /// <summary>
        /// Prefix joined directly to the converted path before hashing, with no separator added
        /// between them.
        /// </summary>
        private static string LinuxDocPath = "/mnt/us/documents";
        private static readonly string SeparatorLinux = "/";
        static readonly string SeparatorWin = Path.DirectorySeparatorChar.ToString();

        public void Scan()
        {
        }

        public Book ScanFile(string filepath)
        {
            QuickIOFileInfo fi = new QuickIOFileInfo(filepath);

            var aBook = BookFactory.CreateBook(fi.FullName);

            // Metadata or thumbnail extraction failures are ignored, so a Book is still returned
            // from whatever aBook holds, with FilePath and Size always taken from fi.
            try
            {
                aBook.ExtractMetaData();
                aBook.ExtractThumb(200);
            }
            catch (Exception)
            {
            }
            var book = new Domain.Book
            {
                Title = aBook.DisplayTitle,
                FilePath = fi.FullName,
                Author = aBook.AllAuthors,

                CoverPath = aBook.SmallImage,
                Description = aBook.Description,
                Series = aBook.Series,
                Size = fi.Length,
                IsDRM = aBook.IsDRM
            };
            return book;
        }

        /// <summary>
        /// The caller's path should begin with a separator, since it is appended straight after
        /// LinuxDocPath. Example: "\x\a.azw" becomes "/mnt/us/documents/x/a.azw", and its SHA-1 hex
        /// is returned with an "fs_" prefix.
        /// </summary>
        public static string ComputeHash(string filepath)
        {
            string windowsKindleFilepath = filepath.Replace(SeparatorWin, SeparatorLinux);
             
            var hash = ComputeHash(LinuxDocPath + windowsKindleFilepath, new UTF8Encoding());
            
            return "fs_" + hash;
        }

        private static string ComputeHash(string text, Encoding enc)
        {
            var buffer = enc.GetBytes(text);
            var cryptoTransformSha1 = new SHA1CryptoServiceProvider();
            // BitConverter writes bytes as dash-separated pairs, so stripping the dashes and
            // lowercasing gives 40 lowercase hex characters for SHA-1's 20 bytes.
            return BitConverter.ToString(cryptoTransformSha1.ComputeHash(buffer)).Replace("-", "").ToLower();
        }

        public void Copy(string sourceDirectory)
        {
            var targetDirectory = IOHelper.KindlianBookDirectory;
             
            // Copies sourceDirectory into KindlianBookDirectory with overwrite enabled and
            // IOHelper's search option.
            var qio = new QuickIOTransferDirectoryCopyService(new QuickIOTransferObserver(),
                new QuickIODirectoryInfo(sourceDirectory),
                targetDirectory,
                1, 3
                , IOHelper.SearchOption, overwrite: true);

            qio.Observer.DirectoryCreationError += ObserverOnDirectoryCreationError;
            qio.Observer.FileCopyStarted += OnFileCopyStarted;
            qio.Observer.FileCopyProgress += OnFileCopyProgress;
            qio.Observer.FileCopyError += ObserverOnFileCopyError;

            qio.FileCopyFinished += OnFileCopyFinished;


            // All handlers are attached before Start, so events raised once the transfer runs
            // reach them.
            qio.Start();
        }

        private static void ObserverOnDirectoryCreationError(object sender, QuickIOTransferDirectoryCreationErrorEventArgs e)
        {
            return;
        }
        private static void ObserverOnFileCopyError(object sender, QuickIOTransferFileCopyErrorEventArgs e)
        {
            return;
        }

        private static void OnFileCopyStarted(object sender, QuickIOTransferFileCopyStartedEventArgs e)
        {
            return;
        }
        /// <summary>
        /// Resolves both paths to full form, then copies the source's sibling ".sdr" folder into
        /// the directory of path. Example: source "C:\in\b.kfx" and path "D:\lib\b.kfx" copy
        /// "C:\in\b.sdr" to "D:\lib\b.sdr". Nothing happens if that folder is absent, and
        /// exceptions are shown via ShowMessage instead of being thrown.
        /// </summary>
        public static void CopyKfxBook(string source, string path)
        {
            path = new QuickIOFileInfo(path).FullName;
            source = new QuickIOFileInfo(source).FullName;


            string ext = System.IO.Path.GetExtension(path)?.ToLower();
            try
            {
                if (ext != null)
                {
                    var dirToCopy = Path.ChangeExtension(source, ".sdr");

                    if (Directory.Exists(dirToCopy))
                    {
                        var name = QuickIOPath.GetName(dirToCopy);
                        var newPath = Path.Combine(Path.GetDirectoryName(path), name);

                        if (!Directory.Exists(newPath))
                        {
                            Directory.CreateDirectory(newPath);
                        }

                        QuickIODirectory.Copy(dirToCopy, newPath, true);
                    }

                }
            }
            catch (Exception ex)
            {
                ShowMessage.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same as CopyKfxBook, except the ".sdr" folder is found next to path and copied into
        /// targetDir, and neither path is resolved to full form first.
        /// </summary>
        public static void CopyKfxBookDirectory(string path, string targetDir)
        { 
            string ext = System.IO.Path.GetExtension(path)?.ToLower();
            try
            {
                if (ext != null)
                {
                    var dirToCopy = Path.ChangeExtension(path, ".sdr");

                    if (Directory.Exists(dirToCopy))
                    {
                        var name = QuickIOPath.GetName(dirToCopy);
                        var newPath = Path.Combine(targetDir, name);

                        if (!Directory.Exists(newPath))
                        {
                            Directory.CreateDirectory(newPath);
                        }

                        QuickIODirectory.Copy(dirToCopy, newPath, true);
                    }

                }
            }
            catch (Exception ex)
            {
                ShowMessage.ShowError(ex.Message);
            }
        }

        private static void OnFileCopyFinished(object sender, QuickIOTransferFileCopyFinishedEventArgs e)
        {
            // The event may arrive off the UI thread, so publishing is queued through the WPF
            // dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                IoC.Get<IEventAggregator>().PublishOnUIThread(new ScanMessage(Messages.Scan, e.JobEventArgs.TargetPath))));
        }

        private static void OnFileCopyProgress(object sender, QuickIOTransferFileCopyProgressEventArgs e)
        {

        }
    }
}
