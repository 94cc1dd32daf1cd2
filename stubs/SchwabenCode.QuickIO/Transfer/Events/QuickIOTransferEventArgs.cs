// Stand-in for SchwabenCode.QuickIO.Transfer.Events (QuickIO.NET 2.x, not served here): the event data of the copy services.
using System;

namespace SchwabenCode.QuickIO.Transfer.Events
{
    /// <summary>Common part of the per-file events: where the file comes from and where it goes.</summary>
    public abstract class QuickIOTransferFileEventArgs : EventArgs
    {
        protected QuickIOTransferFileEventArgs(string sourcePath, string targetPath)
        {
            SourcePath = sourcePath;
            TargetPath = targetPath;
        }

        public string SourcePath { get; }

        /// <summary>Full path of the target file.</summary>
        public string TargetPath { get; }
    }

    public class QuickIOTransferFileCopyStartedEventArgs : QuickIOTransferFileEventArgs
    {
        public QuickIOTransferFileCopyStartedEventArgs(string sourcePath, string targetPath)
            : base(sourcePath, targetPath)
        {
        }
    }

    public class QuickIOTransferFileCopyProgressEventArgs : QuickIOTransferFileEventArgs
    {
        public QuickIOTransferFileCopyProgressEventArgs(string sourcePath, string targetPath, ulong bytesTransferred, ulong totalBytes)
            : base(sourcePath, targetPath)
        {
            BytesTransferred = bytesTransferred;
            TotalBytes = totalBytes;
        }

        public ulong BytesTransferred { get; }

        public ulong TotalBytes { get; }

        /// <summary>Share of the current file copied so far, 0 to 100 (100 for an empty file).</summary>
        public double Percentage => TotalBytes == 0 ? 100.0 : BytesTransferred * 100.0 / TotalBytes;
    }

    public class QuickIOTransferFileCopyFinishedEventArgs : QuickIOTransferFileEventArgs
    {
        public QuickIOTransferFileCopyFinishedEventArgs(string sourcePath, string targetPath)
            : base(sourcePath, targetPath)
        {
            JobEventArgs = new QuickIOTransferJobEventArgs(targetPath);
        }

        /// <summary>The event data of the finished copy job.</summary>
        public QuickIOTransferJobEventArgs JobEventArgs { get; }
    }

    public class QuickIOTransferJobEventArgs : EventArgs
    {
        public QuickIOTransferJobEventArgs(string targetPath)
        {
            TargetPath = targetPath;
        }

        /// <summary>Full path of the job's target file.</summary>
        public string TargetPath { get; }
    }

    public class QuickIOTransferFileCopyErrorEventArgs : QuickIOTransferFileEventArgs
    {
        public QuickIOTransferFileCopyErrorEventArgs(string sourcePath, string targetPath)
            : base(sourcePath, targetPath)
        {
        }
    }

    public class QuickIOTransferDirectoryCreationErrorEventArgs : EventArgs
    {
        public QuickIOTransferDirectoryCreationErrorEventArgs(string targetPath)
        {
            TargetPath = targetPath;
        }

        /// <summary>Full path of the folder that could not be created.</summary>
        public string TargetPath { get; }
    }
}
