/*
 * Holds one library book as a row of the Books table, with its file path, cover, metadata and
 * download state stored as columns. Size and Type are worked out from stored columns and are not
 * mapped. Devices walks the DeviceBooks link entities to reach each device holding this book.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Kindlian.Domain
{
    [Table("Books")]
    public class Book
    {
        public Book()
        {
            Id = Guid.NewGuid();
            DateAdd = DateTime.Now;
            Collections = new System.Collections.ObjectModel.ObservableCollection<Collection>();
            DeviceBooks = new System.Collections.ObjectModel.ObservableCollection<DeviceBook>();
        }
        [Key]
        public Guid Id { get; set; }

        public string Title { get; set; }
        public string Author { get; set; }
        public string FilePath { get; set; }
        public string CoverPath { get; set; }
        public DateTime DateAdd { get; set; }
        public string Description { get; set; }
        public int Rating { get; set; }
        public bool IsDRM { get; set; }
        public string Series { get; set; }
        public int SeriesNumber { get; set; }
        public bool IsDownloaded { get; set; }
        public string SizeRaw { get; set; }
        [NotMapped]
        public ulong Size
        {
            // Reads the decimal text in SizeRaw, so SizeRaw must be set first; a null or
            // non-numeric value makes the getter throw.
            get { return ulong.Parse(SizeRaw); }
            set { SizeRaw = value.ToString(); }
        }

        public virtual ICollection<Collection> Collections { get; set; }
        public virtual ICollection<DeviceBook> DeviceBooks { get; set; }

        [NotMapped]
        public IEnumerable<Device> Devices
        {
            get { return DeviceBooks.Where(d => d.Book.Equals(this)).Select(b => b.Device); }
        }

        [NotMapped]
        public string Type
        {
            get
            {
                // For "C:\b\Dune.azw3" this yields "AZW3", and a null FilePath gives null.
                return System.IO.Path.GetExtension(FilePath)?.ToUpper().TrimStart(new char[] {'.'});
            }
        }
    }
}
