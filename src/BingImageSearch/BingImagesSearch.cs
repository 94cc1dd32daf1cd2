/*
 * Fetches Bing image results by building a query URL from the saved size, color, type and people
 * settings, loading the page through a browser-backed HtmlWeb on the UI thread, and parsing the
 * result lists into BingImage items. Search does its work in a Task.Run task and sends only the
 * page load to the UI thread. It then hands the loaded document to DeserializeImpl. Search catches
 * exceptions instead of throwing them: it stores the message in Message and returns an empty
 * array. DeserializeImpl skips each item that fails to parse and appends its error to Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using AlfaReader.Core;
using Newtonsoft.Json;
using System.Web;
using SoltaRia.Common;
using System.IO.Compression;
using Caliburn.Micro;
using System.Runtime.CompilerServices;

namespace Kindlian.BingImageSearch
{
    public class BingImagesSearch
    {
        /// <summary>
        /// One instance is reused for every search, so cookies set by earlier loads carry over to
        /// later ones.
        /// </summary>
        private HtmlWeb htmlWeb;

        public BingImagesSearch()
        {
            htmlWeb = new HtmlWeb()
            {
                UseCookies = true,
                CaptureRedirect = true,
            };
        }

        public async Task<BingImage[]> Search(string query)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The query is URL-encoded so spaces and symbols such as & or # cannot break
                    // the URL.
                    string bingSearch = @"https://www.bing.com/images/async?q=" + HttpUtility.UrlEncode(query);

                    string filter = string.Empty;

                    // Each of the four switches appends at most one filter token. An All setting,
                    // or a value that matches no case, appends nothing.
                    switch ((BImageSize)Kindlian.Properties.Settings.Default.SelectedBImageSize)
                    {
                        case BImageSize.Small:
                            filter += "+filterui:imagesize-small";
                            break;
                        case BImageSize.Medium:
                            filter += "+filterui:imagesize-medium";
                            break;
                        case BImageSize.Large:
                            filter += "+filterui:imagesize-large";
                            break;
                        case BImageSize.Extra:
                            filter += "+filterui:imagesize-wallpaper";
                            break;
                        case BImageSize.All:
                            break;
                    }

                    switch ((BImageColor)Kindlian.Properties.Settings.Default.SelectedBImageColor)
                    {
                        case BImageColor.ColorOnly:
                            filter += "+filterui:color2-FGcls_COLOR";
                            break;
                        case BImageColor.BlackAndWhite:
                            filter += "+filterui:color2-FGcls_BLACKANDWHITE";
                            break;
                        case BImageColor.All:
                            break;
                    }

                    switch ((BImageType)Kindlian.Properties.Settings.Default.SelectedBImageType)
                    {
                        case BImageType.Photograph:
                            filter += "+filterui:photo-photo";
                            break;
                        case BImageType.Clipart:
                            filter += "+filterui:photo-clipart";
                            break;
                        case BImageType.LineDrawing:
                            filter += "+filterui:photo-linedrawing";
                            break;
                        case BImageType.AnimatedGIF:
                            filter += "+filterui:photo-animatedgif";
                            break;
                        case BImageType.Transparent:
                            filter += "+filterui:photo-transparent";
                            break;
                        case BImageType.All:
                            break;
                    }

                    switch ((BImagePeople)Kindlian.Properties.Settings.Default.SelectedBImagePeople)
                    {
                        case BImagePeople.JustFaces:
                            filter += "+filterui:face-face";
                            break;
                        case BImagePeople.HeadAndShoulders:
                            filter += "+filterui:face-portrait";
                            break;
                        case BImagePeople.All:
                            break;
                    }

                    // The qft part is added only when a filter was chosen. For example, Large plus
                    // Photograph gives "+filterui:imagesize-large+filterui:photo-photo". That
                    // string goes after "&qft=+filterui%3a", followed by the license token and the
                    // cw and ch values. With every setting on All, the plain query URL is used.
                    if (!string.IsNullOrEmpty(filter))
                        bingSearch += "&qft=+filterui%3a" + filter + "+filterui%3alicense-L2&cw=1149&ch=580";

                    HtmlDocument doc = null;
                    // The page is loaded on the UI thread and stored in doc through the closure.
                    // The worker thread then reads doc and passes it to DeserializeImpl.
                    Execute.OnUIThread(() =>
                    {
                        doc = htmlWeb.LoadFromBrowser(bingSearch);
                    });

                    return DeserializeImpl(doc);
                }
                catch (Exception ex)
                {
                    // This assignment replaces any item errors that DeserializeImpl added to
                    // Message earlier.
                    Message = ex.Message;
                }

                return new BingImage[0];
            });
        }

        string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }


        /// <summary>
        /// Looks at every ol element that has an id attribute and, within it, at the anchor GetNode
        /// returns for class iusc. That anchor's mad attribute holds HTML-encoded JSON for a
        /// BingImageResult. Title comes from its t field, TbUrl from turl and Url from murl. A list
        /// without such an anchor adds no item.
        /// </summary>
        protected BingImage[] DeserializeImpl(HtmlDocument document)
        {
            List<BingImage> items = new List<BingImage>();

            foreach (var n in document.DocumentNode.GetNodes("ol").Where(n => n.HasAttributes && n.Attributes["id"] != null))
            {
                try
                {
                    var lin = n.GetNode("a", "class", "iusc");
                    if (lin != null)
                    {
                        // When mad is missing, null is passed to the deserializer and an exception
                        // follows. The catch below handles it, so only that list is skipped.
                        BingImageResult bImageRes = JsonConvert.DeserializeObject<BingImageResult>(HttpUtility.HtmlDecode(lin.Attributes["mad"]?.Value));
                        BingImage item = new BingImage();
                        item.Title = bImageRes.t;

                        // The first div whose class starts with item_title supplies
                        // TitleNoFormatting. Without one, that property is left unset.
                        var child = n.GetNodes("div").FirstOrDefault(c => c.Attributes["class"] != null && c.Attributes["class"].Value.StartsWith("item_title"))?.FirstChild;
                        if (child != null)
                        {
                            item.TitleNoFormatting = child.InnerText;
                        }
                        // The links are decoded so entities such as &amp; become plain characters.
                        item.TbUrl = HttpUtility.HtmlDecode(bImageRes.turl);
                        item.Url = HttpUtility.HtmlDecode(bImageRes.murl);
                        items.Add(item);
                    }

                }
                catch (Exception ex)
                {
                    // Each skipped item adds its error on a new line, so Message can hold several
                    // errors.
                    Message += Environment.NewLine + ex.Message;
                }

            }

            return items.ToArray();
        }
    }
}
