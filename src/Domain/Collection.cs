using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kindlian.Domain
{
    /// <summary>
    /// A named group of books: a library collection when Device is null, else a collection of
    /// that device.
    /// </summary>
    [Table("Collections")]
    public class Collection
    {
        public Collection()
        {
            Id = Guid.NewGuid();
            Books = new ObservableCollection<Book>();
        }

        [Key]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? DeviceId { get; set; }

        public virtual Device Device { get; set; }

        public virtual ICollection<Book> Books { get; set; }

        public override string ToString() { return Name; }
    }
}
