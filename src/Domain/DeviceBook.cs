using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kindlian.Domain
{
    /// <summary>
    /// A book stored on a device: at most one per book and device, so the pair is the key.
    /// FilePath is relative to the device root; KindleHashValue is the hash the Kindle uses for
    /// that path in its collections file.
    /// </summary>
    [Table("DeviceBooks")]
    public class DeviceBook
    {
        public Guid DeviceId { get; set; }

        public Guid BookId { get; set; }

        public virtual Device Device { get; set; }

        public virtual Book Book { get; set; }

        public string FilePath { get; set; }

        public string KindleHashValue { get; set; }
    }
}
