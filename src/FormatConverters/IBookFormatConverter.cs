namespace Kindlian.FormatConverters
{
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// The FormatConverter interface.
    /// </summary>
    public interface IBookFormatConverter
    {
#region Properties

        /// <summary>
        /// Gets or sets the output file path.
        /// </summary>
        string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        StringBuilder Log { get; set; }

        /// <summary>
        /// Gets the output extension.
        /// </summary>
        string OutputExtension { get; }

        /// <summary>
        /// Gets the input Extension.
        /// </summary>
        string[] InputExtension { get; }

        /// <summary>
        /// The convert async method.
        /// </summary>
        /// <param name="filepat">
        /// The FilePath.
        /// </param>
        /// <returns>
        /// Task
        /// </returns>
        Task<string> ConvertAsync(string filepat);

        /// <summary>
        /// This is the synchronous counterpart of ConvertAsync. It takes no path, so any input it
        /// uses comes from the instance's properties.
        /// </summary>
        string Convert();
#endregion
    }
}
