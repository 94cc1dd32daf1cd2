/*
 * Defines five image size filters from All to Extra. Each member pairs a LocalizableDescription
 * key of the same name with the Strings resource type.
 */
namespace Kindlian.BingImageSearch
{
    using Kindlian.ViewModels;
    using Kindlian.Helpers;
    using Kindlian.Strings;

    /// <summary>
    /// The BImageSize enum.
    /// </summary>
    public enum BImageSize
    {
        /// <summary>
        /// All has value 0, the enum's default, and the sizes follow in increasing order.
        /// </summary>
        [LocalizableDescription("All", typeof(Strings))]
        All,
        [LocalizableDescription("Small", typeof(Strings))]
        Small,
        [LocalizableDescription("Medium", typeof(Strings))]
        Medium,
        [LocalizableDescription("Large", typeof(Strings))]
        Large,
        [LocalizableDescription("Extra", typeof(Strings))]
        Extra
    };
}
