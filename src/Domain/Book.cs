using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Kindlian.Domain
{
    [Table("Books")]
    public class Book
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Book()
        {
            // The key is generated here, so a new Book has an Id before it is saved. DateAdd is
            // local time.
            Id = Guid.NewGuid();
            DateAdd = DateTime.Now;
            // These start empty so items can be added before the entity is attached. Virtual lets
            // Entity Framework lazy-load them.
            Collections = new System.Collections.ObjectModel.ObservableCollection<Collection>();
            DeviceBooks = new System.Collections.ObjectModel.ObservableCollection<DeviceBook>();
        }
        [Key]
        public Guid Id { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }

        public string Title { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string Author { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string FilePath { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string CoverPath { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public DateTime DateAdd { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string Description { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public int Rating { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public bool IsDRM { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string Series { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public int SeriesNumber { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public bool IsDownloaded { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string SizeRaw { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        [NotMapped]
        public ulong Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ulong.Parse(SizeRaw); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SizeRaw = value.ToString(); }
        }

        public virtual ICollection<Collection> Collections { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public virtual ICollection<DeviceBook> DeviceBooks { [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }

        [NotMapped]
        public IEnumerable<Device> Devices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return DeviceBooks.Where(d => d.Book.Equals(this)).Select(b => b.Device); }
        }

        [NotMapped]
        public string Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // For "C:\b\x.azw3" this gives "AZW3". A null FilePath gives null, and a path
                // without an extension gives an empty string.
                return System.IO.Path.GetExtension(FilePath)?.ToUpper().TrimStart(new char[] {'.'});
            }
        }
    }
}
