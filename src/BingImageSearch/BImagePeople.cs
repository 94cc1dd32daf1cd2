/*
 * Defines the people filter choices for image search. Each member carries a LocalizableDescription
 * attribute with a key matching its name and the Strings resource type.
 */
namespace Kindlian.BingImageSearch
{
    using Kindlian.ViewModels;
    using Kindlian.Helpers;
    using Kindlian.Strings;

    /// <summary>
    /// The BImagePeople enum.
    /// </summary>
    public enum BImagePeople
    {
        /// <summary>
        /// All comes first, so it has value 0 and is what a default BImagePeople holds.
        /// </summary>
        [LocalizableDescription("All", typeof(Strings))]
        All,
        [LocalizableDescription("JustFaces", typeof(Strings))]
        JustFaces,
        [LocalizableDescription("HeadAndShoulders", typeof(Strings))]
        HeadAndShoulders
    };
}
