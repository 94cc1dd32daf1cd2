/*
 * Declares device operations: scanning, finding a USB disk by serial, and creating or finding the
 * Device for a UsbDisk.
 */
using SchwabenCode.QuickIO;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.USB;

namespace Kindlian.Services
{
    public interface IDeviceService
    {
        void ScanDevice();
        UsbDiskCollection UsbDisks { get; set; }
        Device CreateOrFindDevice(UsbDisk disk);
        UsbDisk GetUsbDeviceBySerial(string serial);
    }
}
