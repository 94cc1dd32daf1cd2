using Kindlian.Domain;
using Kindlian.ViewModels;

namespace Kindlian.Core
{
    /// <summary>
    /// A message about a collection; Device is the device view model the collection is shown
    /// for, or null for the library.
    /// </summary>
    public class CollectionMessage
    {
        public CollectionMessage(Messages messages, Collection collection, DeviceViewModel device = null)
        {
            Messages = messages;
            Collection = collection;
            Device = device;
        }

        public Messages Messages { get; }

        public Collection Collection { get; }

        public DeviceViewModel Device { get; }
    }
}
