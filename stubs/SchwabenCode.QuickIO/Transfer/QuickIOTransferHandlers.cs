// Stand-in for SchwabenCode.QuickIO.Transfer (QuickIO.NET 2.x, not served here): event handler types of the copy services.
using SchwabenCode.QuickIO.Transfer.Events;

namespace SchwabenCode.QuickIO.Transfer
{
    public delegate void QuickIOTransferFileCopyStartedHandler(object sender, QuickIOTransferFileCopyStartedEventArgs e);

    public delegate void QuickIOTransferFileCopyProgressHandler(object sender, QuickIOTransferFileCopyProgressEventArgs e);

    public delegate void QuickIOTransferFileCopyFinishedHandler(object sender, QuickIOTransferFileCopyFinishedEventArgs e);

    public delegate void QuickIOTransferFileCopyErrorHandler(object sender, QuickIOTransferFileCopyErrorEventArgs e);

    public delegate void QuickIOTransferDirectoryCreationErrorHandler(object sender, QuickIOTransferDirectoryCreationErrorEventArgs e);
}
