using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Kindlian.USB
{
    /// <summary>
    /// Ejects a removable drive. Failures throw; the caller shows the message.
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
        const int LockTries = 10;
        const int LockWait = 200;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security,
            uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] inBuffer, int inSize,
            IntPtr outBuffer, int outSize, out int returned, IntPtr overlapped);

        /// <param name="driveLetter">"E:" on Windows; the mount point path elsewhere.</param>
        public static void RemoveDrive(string driveLetter)
        {
            if (string.IsNullOrWhiteSpace(driveLetter))
                throw new ArgumentException("No drive given.", nameof(driveLetter));

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                EjectWindows(driveLetter);
            else
                Unmount(driveLetter);
        }

        static void EjectWindows(string driveLetter)
        {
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
                if (!Control(handle, FsctlDismountVolume, null)
                    || !Control(handle, IoctlStorageMediaRemoval, new byte[] { 0 })
                    || !Control(handle, IoctlStorageEjectMedia, null))
                    throw new Win32Exception();
            }
        }

        static bool Control(SafeFileHandle handle, uint code, byte[] input)
        {
            return DeviceIoControl(handle, code, input, input?.Length ?? 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
        }

        // Not Windows: a plain stand-in for the eject, which only unmounts the mount point with
        // `umount` (the drive itself is not powered off).
        static void Unmount(string mountPoint)
        {
            var info = new ProcessStartInfo("umount", "\"" + mountPoint.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(10000))
                {
                    try { process.Kill(); } catch (InvalidOperationException) { }
                    throw new InvalidOperationException($"umount {mountPoint} did not finish in 10 seconds.");
                }
                if (process.ExitCode != 0)
                {
                    var message = error.Result.Trim();
                    if (message.Length == 0)
                        message = output.Result.Trim();
                    throw new InvalidOperationException(message.Length > 0 ? message : $"umount {mountPoint} failed ({process.ExitCode}).");
                }
            }
        }
    }
}
