namespace Kindlian.Virtual
{
    public static class AppStrings
    {
        /// <summary>
        /// The folder below the device root where a Kindle keeps its books.
        /// </summary>
        public const string DefaultBookDirectory = "documents";
    }
}
