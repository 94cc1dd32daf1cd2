/*
 * Tests three parts of cover search. PageSearch feeds hand-built result markup to the protected
 * DeserializeImpl. Reflection checks that every member of the four image filter enums has a
 * non-empty Description. ImageSearchViewModel.DownloadAsync is driven with file URIs inside a
 * TestLibrary, and the test checks the file left in IOHelper.KindlianImageDirectory and the
 * CoverPath of the BookEditViewModel.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Kindlian.BingImageSearch;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Kindlian.Tests
{
    public class CoverSearchTests
    {
        /// <summary>Reaches the result parsing Search runs on the page it loads.</summary>
        private class PageSearch : BingImagesSearch
        {
            public BingImage[] Read(string html)
            {
                var document = new HtmlDocument();
                document.LoadHtml(html);
                return DeserializeImpl(document);
            }
        }

        /// <summary>
        /// Builds one result: an ordered list whose iusc anchor carries the mad JSON, with an
        /// optional title div beside it.
        /// </summary>
        private static string Result(string id, string mad, string titleDiv = "")
        {
            return $"<ol id=\"{id}\"><li><a class=\"iusc\" mad=\"{mad}\" href=\"#\">x</a>{titleDiv}</li></ol>";
        }

        [Fact]
        public void ResultsComeFromTheMadJsonAndABrokenOneIsSkippedWithItsError()
        {
            // The attribute holds HTML-encoded JSON whose URLs are HTML-encoded once more.
            const string duneMad = "{&quot;t&quot;:&quot;Dune cover&quot;,&quot;turl&quot;:&quot;https://tse.example/th?id=1&amp;amp;w=80&quot;,"
                + "&quot;murl&quot;:&quot;https://img.example/dune.jpg?a=1&amp;amp;b=2&quot;}";
            // The JSON stops right after "turl":, so deserializing it must fail.
            const string broken = "{\"t\":\"Broken\",\"turl\":";
            const string arrakisMad = "{&quot;t&quot;:&quot;Arrakis&quot;,&quot;turl&quot;:&quot;https://tse.example/th?id=2&quot;,"
                + "&quot;murl&quot;:&quot;https://img.example/arrakis.png&quot;}";
            var html = "<html><body>"
                + Result("r1", duneMad, "<div class=\"item_title infnmpt\"><a href=\"#\">Dune (Frank Herbert)</a></div>")
                + Result("r2", broken.Replace("\"", "&quot;"))
                + Result("r3", arrakisMad)
                + "</body></html>";
            var search = new PageSearch();

            var results = search.Read(html);

            // The broken result is skipped, and the other two keep their page order.
            Assert.Equal(2, results.Length);
            Assert.Equal("Dune cover", results[0].Title);
            Assert.Equal("Dune (Frank Herbert)", results[0].TitleNoFormatting);
            // Both levels of encoding are undone: &amp;amp; in the attribute ends up as a plain &
            // in the URL.
            Assert.Equal("https://tse.example/th?id=1&w=80", results[0].TbUrl);
            Assert.Equal("https://img.example/dune.jpg?a=1&b=2", results[0].Url);
            Assert.Equal("Arrakis", results[1].Title);
            // Without a title div, TitleNoFormatting stays null.
            Assert.Null(results[1].TitleNoFormatting);
            Assert.Equal("https://img.example/arrakis.png", results[1].Url);
            // The expected Message is a newline followed by the error Json.NET raises for the same
            // broken text, so the parser must report exactly that error and keep going.
            var error = Record.Exception(() => JsonConvert.DeserializeObject<BingImageResult>(broken));
            Assert.Equal(Environment.NewLine + error.Message, search.Message);
        }

        [Fact]
        public void FilterMembersAreDescribedByTheirStringsTexts()
        {
            var field = typeof(BImageColor).GetField(nameof(BImageColor.BlackAndWhite));
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            Assert.Equal(Strings.Strings.BlackAndWhite, description.Description);

            // Every member of the four filters has its text (a missing key would give null).
            var members = new[] { typeof(BImageSize), typeof(BImageColor), typeof(BImageType), typeof(BImagePeople) }
                .SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static));
            // Public static fields of an enum are its members, so this covers every value of the
            // four filters.
            Assert.All(members, m => Assert.False(string.IsNullOrEmpty(
                ((DescriptionAttribute)Attribute.GetCustomAttribute(m, typeof(DescriptionAttribute))).Description), m.Name));
        }

        [Fact]
        [Trait("Category", "Database")]
        public async Task TheChosenPictureIsDownloadedIntoTheLibraryImagesAndBecomesTheEditedCover()
        {
            using (var library = new TestLibrary())
            {
                var picture = Path.Combine(library.Root, "found", "dune.png");
                Directory.CreateDirectory(Path.GetDirectoryName(picture));
                var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
                File.WriteAllBytes(picture, bytes);
                var book = new BookViewModel(new Book { Title = "Dune", Author = "Frank Herbert", FilePath = library.MakeFile("dune.epub") });
                var edit = new BookEditViewModel(book);
                // A file URI lets the download read a local picture.
                var search = new ImageSearchViewModel(edit) { SelectedResult = new BingImage { Url = new Uri(picture).AbsoluteUri } };

                await search.DownloadAsync();

                // Exactly one file is left, and it keeps the extension of the source URL.
                var cover = Directory.GetFiles(IOHelper.KindlianImageDirectory).Single();
                Assert.Equal(".png", Path.GetExtension(cover));
                Assert.Equal(bytes, File.ReadAllBytes(cover));
                Assert.Equal(cover, edit.CoverPath);
                // The book itself changes only when the edit is confirmed.
                Assert.Null(book.CoverPath);

                // A picture that cannot be fetched leaves no file and the cover as it was.
                search.SelectedResult = new BingImage { Url = new Uri(picture + ".missing.jpg").AbsoluteUri };
                await search.DownloadAsync();

                Assert.False(string.IsNullOrEmpty(search.Message));
                // The failed download adds no file and leaves the edit's cover on the earlier
                // picture.
                Assert.Equal(cover, Directory.GetFiles(IOHelper.KindlianImageDirectory).Single());
                Assert.Equal(cover, edit.CoverPath);
            }
        }
    }
}
