using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Web;
using HtmlAgilityPack;
using SoltaRia.Common;
using System.Runtime.CompilerServices;

namespace Kindlian.BingImageSearch
{
    /// <summary>
    /// Shape of the JSON held in the "mad" attribute of each result link. Property names must match
    /// the JSON keys as they are, or the value stays null after deserializing.
    /// </summary>
    public class BingImageResult
    {
        /// <summary>
        /// Identify of partial results inside
        /// </summary>
        public string cid { get; set; }
        /// <summary>
        /// Real URL of the actual page
        /// </summary>
        public string purl { get; set; }
        /// <summary>
        /// Real URl of the picture in original size
        /// </summary>
        public string murl { get; set; }
        /// <summary>
        /// Thumbnail URL
        /// </summary>
        public string turl { get; set; }
        /// <summary>
        /// MD5 hash of <see cref="turl"/> value
        /// </summary>
        public string md5 { get; set; }
        /// <summary>
        /// Bing key value of results
        /// </summary>
        public string shkey { get; set; }
        /// <summary>
        /// Name of picture
        /// </summary>
        public string t { get; set; }
        /// <summary>
        /// Id of result
        /// </summary>
        public string mid { get; set; }
        /// <summary>
        /// Description of picture
        /// </summary>
        public string desc { get; set; }
    }
}
