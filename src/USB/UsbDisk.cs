using System.Collections.ObjectModel;

namespace Kindlian.USB
{
    /// <summary>
    /// A removable USB disk. Name and Letter both hold the drive ("E:").
    /// </summary>
    public class UsbDisk
    {
        public string Name { get; set; } = string.Empty;
        public string Letter { get; set; } = string.Empty;
        public string Volume { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        /// <summary>Never null; empty when unknown.</summary>
        public string Serial { get; set; } = string.Empty;
        public ulong Size { get; set; }
        public ulong FreeSpace { get; set; }

        public override string ToString()
        {
            var text = Letter;
            if (!string.IsNullOrEmpty(Volume))
                text += " " + Volume;
            if (!string.IsNullOrEmpty(Model))
                text += " (" + Model + ")";
            return text;
        }
    }

    /// <summary>
    /// The disks the manager found; views bind it, the device service adds and removes items.
    /// </summary>
    public class UsbDiskCollection : ObservableCollection<UsbDisk>
    {
    }
}
