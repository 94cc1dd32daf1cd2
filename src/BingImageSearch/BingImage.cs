namespace Kindlian.BingImageSearch
{
    /// <summary>
    /// One image found by BingImagesSearch.
    /// </summary>
    public class BingImage
    {
        public string Title { get; set; }

        public string TitleNoFormatting { get; set; }

        /// <summary>
        /// Thumbnail address.
        /// </summary>
        public string TbUrl { get; set; }

        /// <summary>
        /// Address of the picture in its original size.
        /// </summary>
        public string Url { get; set; }
    }
}
