/*
 * Pairs a Messages value with a Device; both are fixed at construction, so a receiver reads them
 * unchanged.
 */
using Kindlian.Domain;

namespace Kindlian.Core
{
    public class DeviceMessage
    {
        public DeviceMessage(Messages messages, Device device)
        {
            Messages = messages;
            Device = device;
        }

        public Messages Messages { get; }

        public Device Device { get; }
    }
}
