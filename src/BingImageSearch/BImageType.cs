/*
 * Lists six image type filters, from All to Transparent, each marked with a LocalizableDescription
 * key of the same name and the Strings resource type.
 */
namespace Kindlian.BingImageSearch
{
    using Kindlian.ViewModels;
    using Kindlian.Helpers;
    using Kindlian.Strings;

    /// <summary>
    /// The BImageType enum.
    /// </summary>
    public enum BImageType
    {
        /// <summary>
        /// As the first member, All is 0 and is the value an unset BImageType field holds.
        /// </summary>
        [LocalizableDescription("All", typeof(Strings))]
        All,
        [LocalizableDescription("Photograph", typeof(Strings))]
        Photograph,
        [LocalizableDescription("Clipart", typeof(Strings))]
        Clipart,
        [LocalizableDescription("LineDrawing", typeof(Strings))]
        LineDrawing,
        [LocalizableDescription("AnimatedGIF", typeof(Strings))]
        AnimatedGIF,
        [LocalizableDescription("Transparent", typeof(Strings))]
        Transparent
    };
}
