using System.Collections.Generic;
using Kindlian.Domain;

namespace Kindlian.Core
{
    /// <summary>
    /// Files to add to the library, and the collection they go into (null for none).
    /// </summary>
    public class FilesMessage
    {
        public FilesMessage(Messages messages, IEnumerable<string> filePaths, Collection collection)
        {
            Messages = messages;
            FilePaths = filePaths;
            Collection = collection;
        }

        public Messages Messages { get; }

        public IEnumerable<string> FilePaths { get; }

        public Collection Collection { get; }
    }
}
