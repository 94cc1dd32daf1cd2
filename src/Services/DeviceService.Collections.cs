using System.IO;

namespace Kindlian.Services
{
    public partial class DeviceService
    {
        /// <summary>
        /// The Kindle's collections file below the device root, starting with a separator so it
        /// can follow the device's Letter directly.
        /// </summary>
        public static readonly string JsonCollectionFileName =
            Path.DirectorySeparatorChar + Path.Combine("system", "collections.json");
    }
}
