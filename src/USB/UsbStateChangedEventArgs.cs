/*
 * Event data pairing a USB state change with the disk it concerns; both are fixed at construction.
 */
using System;

namespace Kindlian.USB
{
    public class UsbStateChangedEventArgs : EventArgs
    {
        public UsbStateChangedEventArgs(UsbStateChange state, UsbDisk disk)
        {
            State = state;
            Disk = disk;
        }

        public UsbStateChange State { get; }
        public UsbDisk Disk { get; }
    }
}
