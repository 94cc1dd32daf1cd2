// Stand-in for SchwabenCode.QuickIO.Transfer (QuickIO.NET 2.x, not served here): copies files into a folder, with events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SchwabenCode.QuickIO.Transfer.Events;

namespace SchwabenCode.QuickIO.Transfer
{
    /// <summary>
    /// Copies one or more files into the folder <c>targetFullName</c>, each under its own name.
    /// <see cref="Start"/> returns only when every file has been copied or has failed.
    /// threadCount is accepted for the callers' sake but ignored: the files are copied one after
    /// another on the thread that calls Start.
    /// </summary>
    public class QuickIOTransferFileCopyService
    {
        private readonly List<QuickIOFileInfo> sourceFileInfos;
        private readonly string targetFullName;
        private readonly int retryCount;
        private readonly bool overwrite;

        public QuickIOTransferFileCopyService(QuickIOFileInfo sourceFileInfo, string targetFullName, int threadCount = 1, int retryCount = 3, bool overwrite = false)
            : this(new[] { sourceFileInfo }, targetFullName, threadCount, retryCount, overwrite)
        {
        }

        /// <param name="threadCount">Ignored: this stand-in copies the files one after another on the caller's thread.</param>
        public QuickIOTransferFileCopyService(IEnumerable<QuickIOFileInfo> sourceFileInfos, string targetFullName, int threadCount = 1, int retryCount = 3, bool overwrite = false)
        {
            this.sourceFileInfos = (sourceFileInfos ?? throw new ArgumentNullException(nameof(sourceFileInfos))).ToList();
            this.targetFullName = QuickIOPathHelper.Normalize(targetFullName);
            this.retryCount = Math.Max(0, retryCount);
            this.overwrite = overwrite;
            Observer = new QuickIOTransferObserver();
        }

        public IQuickIOTransferObserver Observer { get; }

        /// <summary>Raised after each copied file, after the observer's FileCopyFinished.</summary>
        public event QuickIOTransferFileCopyFinishedHandler FileCopyFinished;

        /// <summary>
        /// Copies the files, sequentially, and returns when all are done. A file that cannot be
        /// copied raises FileCopyError instead of throwing. If the target folder cannot be
        /// created, DirectoryCreationError is raised, then FileCopyError for every file.
        /// </summary>
        public void Start()
        {
            var folderError = false;
            try
            {
                Directory.CreateDirectory(targetFullName);
            }
            catch (Exception)
            {
                folderError = true;
                Observer.OnDirectoryCreationError(new QuickIOTransferDirectoryCreationErrorEventArgs(targetFullName));
            }

            foreach (var file in sourceFileInfos)
            {
                var targetPath = Path.Combine(targetFullName, file.Name);
                if (folderError)
                {
                    Observer.OnFileCopyError(new QuickIOTransferFileCopyErrorEventArgs(file.FullName, targetPath));
                    continue;
                }
                QuickIOTransferFileCopier.Copy(Observer, e => FileCopyFinished?.Invoke(this, e), file.FullName, targetPath, retryCount, overwrite);
            }
        }
    }
}
