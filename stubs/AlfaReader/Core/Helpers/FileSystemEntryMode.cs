// Stand-in for AlfaReader.Core.Helpers (the maker's library, not served here): FileSystemEntryMode.
namespace AlfaReader.Core.Helpers
{
    public static class FileSystemEntryMode
    {
        /// <summary>
        /// Passed by the program where the QuickIO copy services take <c>int threadCount</c>, so it
        /// is an int: one copy thread (the QuickIO stand-in copies sequentially anyway).
        /// </summary>
        public const int Async = 1;
    }
}
