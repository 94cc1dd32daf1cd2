/*
 * Opens the drive's volume device through kernel32 and keeps retrying the volume lock while open
 * files block it. It then sends dismount, allow-removal and eject requests, in that order, over
 * the same handle. Control wraps each DeviceIoControl call so that every step reports only success
 * or failure. Any failure becomes a Win32Exception built from the last Win32 error, which
 * SetLastError on both imports preserves.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Kindlian.USB
{
    /// <summary>
    /// Ejects a removable drive: locks and dismounts the volume, then ejects the medium. Failures
    /// throw; the caller shows the message.
    /// </summary>
    public static class RemoveDriveTools
    {
        const uint GenericRead = 0x80000000;
        const uint GenericWrite = 0x40000000;
        const uint FileShareRead = 1;
        const uint FileShareWrite = 2;
        const uint OpenExisting = 3;
        const uint FsctlLockVolume = 0x00090018;
        const uint FsctlDismountVolume = 0x00090020;
        const uint IoctlStorageMediaRemoval = 0x002D4804;
        const uint IoctlStorageEjectMedia = 0x002D4808;
        /// <summary>
        /// Ten lock attempts with nine 200 ms sleeps between them, so a drive that stays busy is
        /// given up on after about 1.8 seconds.
        /// </summary>
        const int LockTries = 10;
        const int LockWait = 200;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security,
            uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] inBuffer, int inSize,
            IntPtr outBuffer, int outSize, out int returned, IntPtr overlapped);

        /// <param name="driveLetter">"E:"</param>
        public static void RemoveDrive(string driveLetter)
        {
            // A trailing slash is trimmed, so "E:\" becomes the device path \\.\E:, which opens
            // the volume itself rather than its root folder.
            var path = @"\\.\" + driveLetter.TrimEnd('\\', '/');
            using (var handle = CreateFile(path, GenericRead | GenericWrite, FileShareRead | FileShareWrite,
                IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new Win32Exception();

                // Files still open on the drive make the lock fail; they may close meanwhile.
                for (var i = 1; !Control(handle, FsctlLockVolume, null); i++)
                {
                    if (i == LockTries)
                        throw new Win32Exception();
                    Thread.Sleep(LockWait);
                }
                // The || chain stops at the first failed request, so eject is never sent to a
                // volume that did not dismount. The single zero byte asks the device to allow
                // media removal before the eject.
                if (!Control(handle, FsctlDismountVolume, null)
                    || !Control(handle, IoctlStorageMediaRemoval, new byte[] { 0 })
                    || !Control(handle, IoctlStorageEjectMedia, null))
                    throw new Win32Exception();
            }
        }

        /// <summary>
        /// Null input is sent with size zero; no output buffer is used and the returned byte count
        /// is discarded.
        /// </summary>
        static bool Control(SafeFileHandle handle, uint code, byte[] input)
        {
            return DeviceIoControl(handle, code, input, input?.Length ?? 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
        }
    }
}
