namespace Kindlian.Core
{
    /// <summary>
    /// Sent for each file a scan has copied; FilePath is where the copy landed.
    /// </summary>
    public class ScanMessage
    {
        public ScanMessage(Messages messages, string filePath)
        {
            Messages = messages;
            FilePath = filePath;
        }

        public Messages Messages { get; }

        public string FilePath { get; }
    }
}
