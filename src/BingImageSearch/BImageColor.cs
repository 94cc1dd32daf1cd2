/*
 * Defines the three color filter choices, each marked with a LocalizableDescription attribute
 * whose key matches the member name and whose resource type is Strings.
 */
namespace Kindlian.BingImageSearch
{
    using Kindlian.ViewModels;
    using Kindlian.Helpers;
    using Kindlian.Strings;

    /// <summary>
    /// The BImageColor enum.
    /// </summary>
    public enum BImageColor
    {
        [LocalizableDescription("All", typeof(Strings))]
        All,
        [LocalizableDescription("ColorOnly", typeof(Strings))]
        ColorOnly,
        [LocalizableDescription("BlackAndWhite", typeof(Strings))]
        BlackAndWhite
    };
}
