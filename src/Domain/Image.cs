/*
 * Maps one row of the Images table: a picture's raw bytes under a Guid key that each new instance
 * draws in its constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kindlian.Domain
{
    [Table("Images")]
    public class Image
    {
        public Image()
        {
            Id = Guid.NewGuid();
        }

        [Key]
        public Guid Id { get; set; }

        public byte[] ImageByte { get; set; }
    }
}
