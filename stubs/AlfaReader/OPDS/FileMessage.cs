// Stand-in for AlfaReader.OPDS.Core (the maker's OPDS module, not served here): the message an OPDS catalog sends about a file.
namespace AlfaReader.OPDS.Core
{
    public enum OPDSMessages
    {
        /// <summary>A book file was downloaded to <see cref="FileMessage.FilePath"/> and should join the library.</summary>
        DownloadFile
    }

    public class FileMessage
    {
        public FileMessage(OPDSMessages messages, string filePath)
        {
            Messages = messages;
            FilePath = filePath;
        }

        public OPDSMessages Messages { get; }

        public string FilePath { get; }
    }
}
