using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace Kindlian.USB
{
    /// <summary>
    /// Lists the removable USB disks and reports disks plugged in or removed, found by polling
    /// every two seconds once the first StateChanged handler subscribes.
    /// </summary>
    public class UsbManager
    {
        const int PollInterval = 2000;

        readonly object pollLock = new object();
        readonly object eventLock = new object();
        Dictionary<string, UsbDisk> known;
        UsbStateChangedEventHandler stateChanged;
        Timer timer;
        readonly SynchronizationContext context;

        public UsbManager()
        {
            // The disks present now are the baseline; later changes are reported as events.
            known = ToDictionary(TryReadDisks() ?? new List<UsbDisk>());
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Raised one event at a time, on the thread that created the manager when it has a
        /// synchronization context (the UI thread), else on a timer thread. A removed disk is the one seen before,
        /// so its Name is its letter.
        /// </summary>
        public event UsbStateChangedEventHandler StateChanged
        {
            add
            {
                lock (eventLock)
                {
                    stateChanged += value;
                    if (timer == null)
                        timer = new Timer(Poll, null, PollInterval, PollInterval);
                }
            }
            remove
            {
                lock (eventLock)
                {
                    stateChanged -= value;
                    if (stateChanged == null && timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }
            }
        }

        public UsbDiskCollection GetAvailableDisks()
        {
            var disks = new UsbDiskCollection();
            foreach (var disk in TryReadDisks() ?? new List<UsbDisk>())
                disks.Add(disk);
            return disks;
        }

        void Poll(object state)
        {
            // Non-reentrant: a tick that comes while the previous one still runs is skipped.
            if (!Monitor.TryEnter(pollLock))
                return;
            try
            {
                var disks = TryReadDisks();
                if (disks == null)
                    return;
                var current = ToDictionary(disks);
                var changes = known.Where(p => !current.ContainsKey(p.Key))
                    .Select(p => new UsbStateChangedEventArgs(UsbStateChange.Removed, p.Value))
                    .Concat(current.Where(p => !known.ContainsKey(p.Key))
                        .Select(p => new UsbStateChangedEventArgs(UsbStateChange.Added, p.Value)))
                    .ToList();
                known = current;
                foreach (var change in changes)
                {
                    try
                    {
                        if (context != null)
                            context.Send(_ => stateChanged?.Invoke(change), null);
                        else
                            stateChanged?.Invoke(change);
                    }
                    catch (Exception e)
                    {
                        // An exception escaping a timer thread would end the process.
                        Trace.WriteLine("UsbManager: StateChanged handler failed: " + e);
                    }
                }
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        static Dictionary<string, UsbDisk> ToDictionary(List<UsbDisk> disks)
        {
            var result = new Dictionary<string, UsbDisk>(StringComparer.OrdinalIgnoreCase);
            foreach (var disk in disks)
                result[disk.Letter] = disk;
            return result;
        }

        /// <summary>Returns null when the disks could not be read (WMI exists on Windows only).</summary>
        static List<UsbDisk> TryReadDisks()
        {
            try
            {
                return ReadWmiDisks();
            }
            catch (Exception e)
            {
                Trace.WriteLine("UsbManager: reading disks failed: " + e.Message);
                return null;
            }
        }

        static List<UsbDisk> ReadWmiDisks()
        {
            var disks = new List<UsbDisk>();
            using (var drives = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            {
                foreach (ManagementObject drive in drives.Get())
                {
                    var model = (drive["Model"] as string ?? string.Empty).Trim();
                    var serial = SerialFromPnpId(drive["PNPDeviceID"] as string);
                    if (serial.Length == 0)
                        serial = (drive["SerialNumber"] as string ?? string.Empty).Trim();

                    var driveId = ((string)drive["DeviceID"]).Replace("\\", "\\\\");
                    foreach (var partition in Associators($"Win32_DiskDrive.DeviceID='{driveId}'", "Win32_DiskDriveToDiskPartition"))
                    {
                        foreach (var logical in Associators($"Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'", "Win32_LogicalDiskToPartition"))
                        {
                            var letter = (string)logical["DeviceID"];
                            disks.Add(new UsbDisk
                            {
                                Name = letter,
                                Letter = letter,
                                Volume = logical["VolumeName"] as string ?? string.Empty,
                                Model = model,
                                Serial = serial,
                                Size = Convert.ToUInt64(logical["Size"] ?? 0UL),
                                FreeSpace = Convert.ToUInt64(logical["FreeSpace"] ?? 0UL),
                            });
                        }
                    }
                }
            }
            return disks;
        }

        static List<ManagementObject> Associators(string objectPath, string assocClass)
        {
            using (var searcher = new ManagementObjectSearcher($"ASSOCIATORS OF {{{objectPath}}} WHERE AssocClass = {assocClass}"))
                return searcher.Get().Cast<ManagementObject>().ToList();
        }

        /// <summary>
        /// "USBSTOR\DISK&amp;VEN_KINDLE&amp;...\B024XXXXXXXX&amp;0" -> "B024XXXXXXXX". Ids Windows made up
        /// for disks without a serial ("7&amp;2a9e3c4f&amp;0") give "".
        /// </summary>
        static string SerialFromPnpId(string pnpId)
        {
            if (string.IsNullOrEmpty(pnpId))
                return string.Empty;
            var last = pnpId.Substring(pnpId.LastIndexOf('\\') + 1);
            var amp = last.IndexOf('&');
            if (amp < 0)
                return last;
            return amp == last.LastIndexOf('&') ? last.Substring(0, amp) : string.Empty;
        }
    }
}
