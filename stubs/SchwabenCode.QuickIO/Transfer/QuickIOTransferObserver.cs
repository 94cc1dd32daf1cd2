// Stand-in for SchwabenCode.QuickIO.Transfer (QuickIO.NET 2.x, not served here): the observer that carries the copy services' events.
using SchwabenCode.QuickIO.Transfer.Events;

namespace SchwabenCode.QuickIO.Transfer
{
    /// <summary>
    /// Receives the copy services' events. The On* methods are how a service raises them; each
    /// raises its event with the observer as sender.
    /// </summary>
    public interface IQuickIOTransferObserver
    {
        event QuickIOTransferFileCopyStartedHandler FileCopyStarted;

        event QuickIOTransferFileCopyProgressHandler FileCopyProgress;

        event QuickIOTransferFileCopyFinishedHandler FileCopyFinished;

        event QuickIOTransferFileCopyErrorHandler FileCopyError;

        event QuickIOTransferDirectoryCreationErrorHandler DirectoryCreationError;

        void OnFileCopyStarted(QuickIOTransferFileCopyStartedEventArgs e);

        void OnFileCopyProgress(QuickIOTransferFileCopyProgressEventArgs e);

        void OnFileCopyFinished(QuickIOTransferFileCopyFinishedEventArgs e);

        void OnFileCopyError(QuickIOTransferFileCopyErrorEventArgs e);

        void OnDirectoryCreationError(QuickIOTransferDirectoryCreationErrorEventArgs e);
    }

    public class QuickIOTransferObserver : IQuickIOTransferObserver
    {
        public event QuickIOTransferFileCopyStartedHandler FileCopyStarted;

        public event QuickIOTransferFileCopyProgressHandler FileCopyProgress;

        public event QuickIOTransferFileCopyFinishedHandler FileCopyFinished;

        public event QuickIOTransferFileCopyErrorHandler FileCopyError;

        public event QuickIOTransferDirectoryCreationErrorHandler DirectoryCreationError;

        public void OnFileCopyStarted(QuickIOTransferFileCopyStartedEventArgs e) => FileCopyStarted?.Invoke(this, e);

        public void OnFileCopyProgress(QuickIOTransferFileCopyProgressEventArgs e) => FileCopyProgress?.Invoke(this, e);

        public void OnFileCopyFinished(QuickIOTransferFileCopyFinishedEventArgs e) => FileCopyFinished?.Invoke(this, e);

        public void OnFileCopyError(QuickIOTransferFileCopyErrorEventArgs e) => FileCopyError?.Invoke(this, e);

        public void OnDirectoryCreationError(QuickIOTransferDirectoryCreationErrorEventArgs e) => DirectoryCreationError?.Invoke(this, e);
    }
}
