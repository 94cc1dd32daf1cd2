/*
 * Defines the Devices table entity, holding a device's identity, linked collections and books,
 * drive letter and book folder, storage figures, and per-device file-type data. Sizes are stored
 * as strings and exposed as ulong, and the file-type data is kept as a byte column written with
 * BinaryFormatter. When that data is read back, a nested binder limits the types the stream may
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Kindlian.Virtual;

namespace Kindlian.Domain {

    [Table("Devices")]
    public class Device {

        /// <summary>
        /// A new device gets a fresh Guid, empty collections and the default book directory, so
        /// callers never meet null collections.
        /// </summary>
        public Device() {

            Id = Guid.NewGuid();
            Collections = new ObservableCollection<Collection>();
            DeviceBooks = new ObservableCollection<DeviceBook>();
            BookDirectory = AppStrings.DefaultBookDirectory;
        }

        [Key]
        public Guid Id { get; set; }

        [Required(ErrorMessage = "{0} is mandatory"), Index(IsUnique = true)]
        public string Name { get; set; }
        public string Serial { get; set; }
        public virtual ICollection<Collection> Collections { get; set; }
        public virtual ICollection<DeviceBook> DeviceBooks { get; set; }

        [NotMapped]
        public IEnumerable<Book> Books { get => DeviceBooks.Where(d => d.Device.Equals(this)).Select(b => b.Book); }

        public string Model { get; set; }
        public Guid EReaderId { get; set; }
        public EReader EReader { get; set; }

        public string SizeRaw { get; set; }
        /// <summary>
        /// Parsed on every read, so a null or non-numeric SizeRaw throws here; setting 1024 stores
        /// "1024".
        /// </summary>
        [NotMapped]
        public ulong Size {
            get => ulong.Parse(SizeRaw);
            set => SizeRaw = value.ToString();
        }

        public string FreeSpaceRaw { get; set; }
        [NotMapped]
        public ulong FreeSpace {
            get => ulong.Parse(FreeSpaceRaw);
            set => FreeSpaceRaw = value.ToString();
        }

        public string Letter { get; set; }
        public byte[] FileDataTypeRow { get; set; }

        /// <summary>
        /// With Letter "E:" and BookDirectory "books", Windows gives "E:\books"; a null
        /// BookDirectory yields just "E:\".
        /// </summary>
        [NotMapped]
        public string BooksPath { get => Path.Combine($"{Letter}{Path.DirectorySeparatorChar}" , BookDirectory ?? string.Empty); }
        public string BookDirectory { get; set; }
        public override string ToString() { return Name; }

        /// <summary>
        /// Each read deserializes a new object, so edits to it are kept only after the object is
        /// assigned back.
        /// </summary>
        [NotMapped]
        public FilesTypeData FilesTypeData { get => DeSerialize(FileDataTypeRow); set => FileDataTypeRow = Serialize(value); }

        FilesTypeData DeSerialize(byte[] serializedObject) {

            // A device with no stored bytes reads as an empty FilesTypeData rather than null.
            if (serializedObject == null)
                return new FilesTypeData();

            IFormatter bf = new BinaryFormatter { Binder = new FilesTypeDataBinder() };

            using (var memStream = new MemoryStream(serializedObject)) {
                var temp = (FilesTypeData)bf.Deserialize(memStream);
                memStream.Close();
                return temp;
            }

        }

        byte[] Serialize(FilesTypeData filesTypeData) {
            // A null value clears the column instead of serializing.
            if (filesTypeData == null)
                return null;

            IFormatter bf = new BinaryFormatter();

            using (var memStream = new MemoryStream()) {
                bf.Serialize(memStream, filesTypeData);
                return memStream.ToArray();
            }
        }

        [NotMapped]
        public bool IsUnplugged { get; set; }

        /// <summary>
        /// Resolves each type named in the stream and throws SerializationException for any that
        /// IsAllowed rejects.
        /// </summary>
        sealed class FilesTypeDataBinder : SerializationBinder {

            public override Type BindToType(string assemblyName, string typeName) {
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsAllowed(type))
                    throw new SerializationException($"Type {typeName} is not allowed.");
                return type;
            }

            /// <summary>
            /// The delegate check comes before the assembly check, so a delegate even in
            /// FilesTypeData's assembly is refused. List&lt;string&gt; passes because string passes
            /// and the type sits in System.Collections.Generic, while Dictionary&lt;string,
            /// Action&gt; fails on Action.
            /// </summary>
            static bool IsAllowed(Type type) {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (typeof(Delegate).IsAssignableFrom(type))
                    return false;
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                if (type.Assembly == typeof(FilesTypeData).Assembly)
                    return true;

                var ns = type.Namespace;
                return type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || ns == "System.Collections" || ns == "System.Collections.Generic" || ns == "System.Collections.ObjectModel";
            }
        }
    }

}
