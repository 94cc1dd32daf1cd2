using System;

namespace Kindlian.Domain
{
    /// <summary>
    /// Bytes and file counts per kind of file on a device; stored in Device.FileDataTypeRow.
    /// </summary>
    [Serializable]
    public class FilesTypeData
    {
        public ulong MOBI { get; set; }

        public int MOBICount { get; set; }

        public ulong PDF { get; set; }

        public int PDFCount { get; set; }

        public ulong TXT { get; set; }

        public int TXTCount { get; set; }

        public ulong MUSIC { get; set; }

        public int MUSICCount { get; set; }

        /// <summary>
        /// Used space not counted in the kinds above.
        /// </summary>
        public ulong Others { get; set; }
    }
}
