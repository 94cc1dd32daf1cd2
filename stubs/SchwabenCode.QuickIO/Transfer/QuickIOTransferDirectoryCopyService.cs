// Stand-in for SchwabenCode.QuickIO.Transfer (QuickIO.NET 2.x, not served here): copies a folder's files into another folder, with events.
using System;
using System.Collections.Generic;
using System.IO;
using SchwabenCode.QuickIO.Transfer.Events;

namespace SchwabenCode.QuickIO.Transfer
{
    /// <summary>
    /// Copies the files of a folder (and of its sub-folders with AllDirectories, keeping their
    /// relative paths) into the folder <c>targetFullName</c>. <see cref="Start"/> returns only
    /// when every file has been copied or has failed. threadCount is accepted for the callers'
    /// sake but ignored: the files are copied one after another on the thread that calls Start.
    /// </summary>
    public class QuickIOTransferDirectoryCopyService
    {
        private readonly QuickIODirectoryInfo sourceDirectoryInfo;
        private readonly string targetFullName;
        private readonly int retryCount;
        private readonly SearchOption searchOption;
        private readonly bool overwrite;

        /// <param name="threadCount">Ignored: this stand-in copies the files one after another on the caller's thread.</param>
        public QuickIOTransferDirectoryCopyService(IQuickIOTransferObserver observer, QuickIODirectoryInfo sourceDirectoryInfo, string targetFullName,
            int threadCount = 1, int retryCount = 3, SearchOption searchOption = SearchOption.TopDirectoryOnly, bool overwrite = false)
        {
            Observer = observer ?? new QuickIOTransferObserver();
            this.sourceDirectoryInfo = sourceDirectoryInfo ?? throw new ArgumentNullException(nameof(sourceDirectoryInfo));
            this.targetFullName = QuickIOPathHelper.Normalize(targetFullName);
            this.retryCount = Math.Max(0, retryCount);
            this.searchOption = searchOption;
            this.overwrite = overwrite;
        }

        public IQuickIOTransferObserver Observer { get; }

        /// <summary>Raised after each copied file, after the observer's FileCopyFinished.</summary>
        public event QuickIOTransferFileCopyFinishedHandler FileCopyFinished;

        /// <summary>
        /// Copies the files, sequentially, and returns when all are done. Throws
        /// DirectoryNotFoundException when the source folder does not exist; source folders that
        /// cannot be read are skipped; a folder that cannot be created raises
        /// DirectoryCreationError and its files are left out; a file that cannot be copied raises
        /// FileCopyError.
        /// </summary>
        public void Start()
        {
            var source = sourceDirectoryInfo.FullName;
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException("Directory not found: " + source);
            }

            var failedFolders = new HashSet<string>();
            CreateFolder(targetFullName, failedFolders);

            bool recursive = searchOption == SearchOption.AllDirectories;
            foreach (var entry in QuickIOPathHelper.Walk(source, "*", searchOption, QuickIOEnumerateOptions.SuppressAllExceptions, recursive))
            {
                var relative = entry.Key.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var targetPath = Path.Combine(targetFullName, relative);
                if (entry.Value == QuickIOFileSystemEntryType.Directory)
                {
                    CreateFolder(targetPath, failedFolders);
                }
                else if (!failedFolders.Contains(Path.GetDirectoryName(targetPath)))
                {
                    QuickIOTransferFileCopier.Copy(Observer, e => FileCopyFinished?.Invoke(this, e), entry.Key, targetPath, retryCount, overwrite);
                }
            }
        }

        private void CreateFolder(string path, HashSet<string> failedFolders)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                failedFolders.Add(path);
                Observer.OnDirectoryCreationError(new QuickIOTransferDirectoryCreationErrorEventArgs(path));
            }
        }
    }
}
