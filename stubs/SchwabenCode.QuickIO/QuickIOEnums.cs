// Stand-in for SchwabenCode.QuickIO (QuickIO.NET 2.x, not served here): the enumeration enums, over System.IO.
namespace SchwabenCode.QuickIO
{
    /// <summary>How enumerations treat folders and files that cannot be read.</summary>
    public enum QuickIOEnumerateOptions
    {
        /// <summary>An unreadable folder stops the enumeration with its exception.</summary>
        None,

        /// <summary>Unreadable folders are skipped and the walk goes on.</summary>
        SuppressAllExceptions
    }

    /// <summary>Kind of an entry returned by <see cref="QuickIODirectory.EnumerateFileSystemEntries"/>.</summary>
    public enum QuickIOFileSystemEntryType
    {
        Directory,
        File
    }
}
