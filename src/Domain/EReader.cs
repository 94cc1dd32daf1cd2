using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kindlian.Domain
{
    /// <summary>
    /// An e-reader model, recognised by the start of a device serial.
    /// </summary>
    [Table("EReaders")]
    public class EReader
    {
        public EReader()
        {
            Id = Guid.NewGuid();
            Device = new ObservableCollection<Device>();
        }

        [Key]
        public Guid Id { get; set; }

        public string SerialPrefix { get; set; }

        public string Name { get; set; }

        public string Year { get; set; }

        public int Number { get; set; }

        public bool IsKindle { get; set; }

        public bool IsCanSyncCollections { get; set; }

        public bool IsSyncCollections { get; set; }

        public Guid? ImageId { get; set; }

        public virtual Image Image { get; set; }

        /// <summary>
        /// The devices of this model; one reader row is shared by many devices.
        /// </summary>
        public virtual ICollection<Device> Device { get; set; }

        public override string ToString() { return Name; }
    }
}
