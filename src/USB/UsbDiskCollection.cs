/*
 * Defines the USB state change kinds and a handler delegate taking UsbStateChangedEventArgs.
 */
using SchwabenCode.QuickIO;
using Kindlian.Helpers;

namespace Kindlian.USB
{
    public enum UsbStateChange
    {
        Added,
        Removing,
        Removed,
    }

    public delegate void UsbStateChangedEventHandler(UsbStateChangedEventArgs e);
}
