/*
 * Tests how a reader device and the library interact: copying books onto the device, importing
 * device files into the library, counting space per file type, reading the device's collections
 * file, and the view models that show or edit a device. Most tests open a TestLibrary, create a
 * device with NewDevice and write real files under its BooksPath. They then check the live objects
 * and, after Restart, what the repository reloads. KindleHash and Import reproduce the reader-side
 * key and the first-connect import, so the tests can predict the stored values.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.Services;
using Kindlian.ViewModels;
using SchwabenCode.QuickIO;
using Xunit;

namespace Kindlian.Tests
{
    public class DeviceTests
    {

        /// <summary>
        /// Builds the key a reader stores for a book: "fs_" followed by the lower-case hex SHA-1 of
        /// the UTF-8 bytes of the path as the reader sees it. The 20 digest bytes give 40 hex
        /// digits, so the key is 43 characters long.
        /// </summary>
        private static string KindleHash(string kindlePath)
        {
            using (var sha1 = SHA1.Create())
                return "fs_" + string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(kindlePath)).Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// A book file on the device, imported into the library as the first-connect scan does:
        /// copied into the library's books folder, then AddFileFromDeviceToLibrary.
        /// </summary>
        private static Book Import(TestLibrary library, Device device, string name)
        {
            var onDevice = Path.Combine(device.BooksPath, name);
            // The device file is written only when it is missing, so importing the same name again
            // reuses the same file and content.
            if (!File.Exists(onDevice))
                File.WriteAllText(onDevice, "book " + name);
            var target = Path.Combine(IOHelper.KindlianBookDirectory, name);
            // Overwrites any earlier copy in the books folder, so repeated imports leave one
            // library file per name.
            File.Copy(onDevice, target, true);
            DeviceService.AddFileFromDeviceToLibrary(device, onDevice, target);
            // Finds the book through its device path, so the result shows that the device link was
            // recorded and not only the library book.
            return library.Repository.FindBookOnDeviceByPath(device, new QuickIOFileInfo(onDevice));
        }

        /// <summary>
        /// CopyFileToDevice places the file in the device's books folder together with the a.sdr
        /// folder beside the source, while the library book keeps the source path. After Restart
        /// the device record holds KindleHash of /mnt/us/documents/a.azw3, the reader's own path.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void ACopiedFileLandsInTheBooksFolderWithItsSdrAndIsRecordedWithTheKindleHash()
        {
            using (var library = new TestLibrary())
            {
                var device = library.NewDevice("B0D4000000000011");
                var path = library.MakeFile(Path.Combine("incoming", "a.azw3"), "kfx");
                library.MakeFile(Path.Combine("incoming", "a.sdr", "a.azw3f"), "notes");

                DeviceService.CopyFileToDevice(device, null, path, false);

                Assert.Equal("kfx", File.ReadAllText(Path.Combine(device.BooksPath, "a.azw3")));
                Assert.True(File.Exists(Path.Combine(device.BooksPath, "a.sdr", "a.azw3f")));
                var book = library.Repository.Books.Single();
                Assert.Equal(path, book.FilePath);
                var stored = library.Restart().GetDeviceBySerial(device.Serial).DeviceBooks.Single();
                Assert.Equal(KindleHash("/mnt/us/documents/a.azw3"), stored.KindleHashValue);
                Assert.Equal(path, stored.Book.FilePath);
            }
        }

        /// <summary>
        /// Importing a.mobi twice from the first device and once from the second must return one
        /// Book object. The first device keeps a single link, and the second device links that same
        /// book instead of a new copy.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void ADeviceFileIsImportedOnceAndTheSameBookIsLinkedAfterwards()
        {
            using (var library = new TestLibrary())
            {
                var first = library.NewDevice("B0D4000000000012", "First");
                var second = library.NewDevice("B0D4000000000013", "Second");

                var book = Import(library, first, "a.mobi");
                Assert.Same(book, Import(library, first, "a.mobi"));
                Assert.Same(book, Import(library, second, "a.mobi"));

                Assert.Same(book, library.Repository.Books.Single());
                Assert.Equal(Path.Combine(IOHelper.KindlianBookDirectory, "a.mobi"), book.FilePath);
                Assert.Single(first.DeviceBooks);
                Assert.Same(book, second.DeviceBooks.Single().Book);
            }
        }

        /// <summary>
        /// Sizes are grouped by extension, ignoring case and including subfolders. a.mobi 10 plus
        /// Sub/b.AZW3 5 gives MOBI 15 with count 2, then PDF 7, TXT 3 and e.MP3 2 as music. f.epub
        /// belongs to no group.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void FileSizesAreCountedPerTypeWithoutCaseAndTheRestIsOthers()
        {
            using (var library = new TestLibrary())
            {
                var device = library.NewDevice("B0D4000000000014");
                void Make(string name, int bytes) => File.WriteAllText(Path.Combine(device.BooksPath, name), new string('x', bytes));
                Directory.CreateDirectory(Path.Combine(device.BooksPath, "Sub"));
                Make("a.mobi", 10);
                Make(Path.Combine("Sub", "b.AZW3"), 5);
                Make("c.Pdf", 7);
                Make("d.txt", 3);
                Make("e.MP3", 2);
                Make("f.epub", 11);
                var folder = new QuickIODirectoryInfo(device.BooksPath);

                DeviceService.CountFileSizes(device, folder);

                var data = device.FilesTypeData;
                Assert.Equal(new ulong[] { 15, 7, 3, 2 }, new[] { data.MOBI, data.PDF, data.TXT, data.MUSIC });
                Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { data.MOBICount, data.PDFCount, data.TXTCount, data.MUSICCount });
                // Others is expected as the rest of the used space, 1000 - 15 - 7 - 3 - 2 - 400 =
                // 573, taking 1000 and 400 as the device's size and free space, rather than summed
                // from the leftover files.
                Assert.Equal(1000UL - 15 - 7 - 3 - 2 - 400, data.Others);
                // CalculateFileSize matches the extension ignoring case and returns the file count
                // with the byte total, here one file of 7 bytes.
                Assert.Equal(Tuple.Create(1, 7UL), DeviceService.CalculateFileSize(folder, ".PDF"));
            }
        }

        /// <summary>
        /// GetKindleFiles accepts book extensions in any case but skips music files and anything
        /// inside an .sdr folder.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void BookFilesOfAnyCaseAreFoundOutsideSdrFolders()
        {
            using (var library = new TestLibrary())
            {
                var device = library.NewDevice("B0D4000000000017");
                // The files are made under device-B0D4000000000017/documents, relying on that
                // folder being this device's BooksPath.
                foreach (var name in new[] { "BOOK.MOBI", "b.Azw3", "song.mp3", Path.Combine("b.sdr", "b.mobi") })
                    library.MakeFile(Path.Combine("device-B0D4000000000017", "documents", name));

                var files = IOHelper.GetKindleFiles(new QuickIODirectoryInfo(device.BooksPath));

                // Ordinal order puts upper-case BOOK.MOBI before b.Azw3, so the expected array is
                // stable.
                Assert.Equal(new[] { "BOOK.MOBI", "b.Azw3" }, files.Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void TheOpenDialogShowsEveryBookExtension()
        {
            // The filter's second |-separated part must list "*" plus each extension, separated by
            // semicolons and in the order of KindlleFileExtensions.
            Assert.Equal(IOHelper.KindlleFileExtensions.Select(e => "*" + e), IOHelper.KindleFileFilter.Split('|')[1].Split(';'));
        }

        /// <summary>
        /// Names are compared ignoring case, so "kitchen" clashes with the other device's "Kitchen"
        /// and disables OK, while the device's own current name does not.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void ADeviceCannotBeRenamedToANameAnotherDeviceHolds()
        {
            using (var library = new TestLibrary())
            {
                library.NewDevice("B0D4000000000018", "Kitchen");
                var edit = new EditDeviceViewModel(library.NewDevice("B0D4000000000019", "Bedroom"));

                Assert.True(edit.CanOK);
                edit.Name = "kitchen";
                Assert.False(edit.CanOK);
            }
        }

        private static void CollectionsFile(Device device, string json)
        {
            // Joins Letter and JsonCollectionFileName by plain concatenation, and creates the
            // folder first so the write does not fail on a missing directory.
            var path = device.Letter + DeviceService.JsonCollectionFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// The part of each key after @ is dropped from the collection name, and book entries match
        /// device hashes ignoring case. The entry fs_0123 matches no book and is skipped.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void CollectionsAreImportedWithTheirBooksLinkedByHashWithoutCase()
        {
            using (var library = new TestLibrary())
            {
                var device = library.NewDevice("B0D4000000000015");
                var a = Import(library, device, "a.mobi");
                var b = Import(library, device, "b.mobi");
                string Hash(Book book) => device.DeviceBooks.Single(d => d.Book == book).KindleHashValue;
                CollectionsFile(device, "{\"Fiction@en-US\": {\"books\": [\"" + Hash(a).ToUpperInvariant() + "\", \"fs_0123\"], \"kindleHashId\": \"*1\"},"
                    + " \"Poetry@en-US\": {\"books\": [\"" + Hash(b) + "\"], \"kindleHashId\": \"*2\"}}");

                // Synchronize imports the collections again on every connect.
                DeviceService.ScanCollections(device);
                // A second scan of the same file must not create a second Fiction collection or
                // link a book twice; the Single lookup below checks this.
                DeviceService.ScanCollections(device);

                var fiction = library.Repository.GetLibraryCollections().Single(c => c.Name == "Fiction");
                Assert.Equal(new[] { a }, fiction.Books);
                // Saving and restarting shows that the collections and their books were stored,
                // not only held in memory.
                library.Repository.Save();
                var collections = library.Restart().GetLibraryCollections().OrderBy(c => c.Name).ToList();
                Assert.Equal(new[] { "Fiction", "Poetry" }, collections.Select(c => c.Name));
                Assert.Equal(new[] { "a.mobi" }, collections[0].Books.Select(x => Path.GetFileName(x.FilePath)));
                Assert.Equal(new[] { "b.mobi" }, collections[1].Books.Select(x => Path.GetFileName(x.FilePath)));
            }
        }

        /// <summary>
        /// With IsCanSyncCollections false, the first pass imports a.mobi but no collections even
        /// though IsSyncCollections is set. Once IsCanSyncCollections is true, the next pass links
        /// the device's books to Fiction.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public async Task SynchronizeImportsTheFilesAndTheCollectionsOnlyWhereTheReaderCanSyncThem()
        {
            using (var library = new TestLibrary())
            {
                // The device service starts with the program, before the reader is plugged in.
                IoC.Get<IDeviceService>();
                var device = library.NewDevice("B0D4000000000020");
                File.WriteAllText(Path.Combine(device.BooksPath, "a.mobi"), "book");
                // This entry has no kindleHashId, which shows the import does not need it.
                CollectionsFile(device, "{\"Fiction@en-US\": {\"books\": [\"" + KindleHash("/mnt/us/documents/a.mobi") + "\"]}}");
                var vm = new DeviceViewModel(device) { IsSyncCollections = true, IsCanSyncCollections = false };

                // Synchronize returns before the work ends, so the helper polls IsBusy every 50
                // ms, up to 1200 times (about 60 seconds), before the asserts run.
                async Task Synchronize()
                {
                    vm.Synchronize();
                    for (var i = 0; vm.IsBusy && i < 1200; i++)
                        await Task.Delay(50);
                }

                await Synchronize();
                Assert.Equal("a.mobi", Path.GetFileName(device.Books.Single().FilePath));
                Assert.Empty(library.Repository.GetLibraryCollections());

                vm.IsCanSyncCollections = true;
                await Synchronize();
                Assert.Equal(device.Books, library.Repository.GetLibraryCollections().Single(c => c.Name == "Fiction").Books);
            }
        }

        /// <summary>
        /// The Broken entry has no books list and the scan stops there: First is imported with its
        /// book, and Third, though well formed, is not.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void AMalformedCollectionsFileImportsNothingAfterTheError()
        {
            using (var library = new TestLibrary())
            {
                var device = library.NewDevice("B0D4000000000016");
                var a = Import(library, device, "a.mobi");
                var hash = device.DeviceBooks.Single().KindleHashValue;
                CollectionsFile(device, "{\"First@x\": {\"books\": [\"" + hash + "\"], \"kindleHashId\": \"*1\"},"
                    + " \"Broken@x\": {\"kindleHashId\": \"*2\"}, \"Third@x\": {\"books\": [\"" + hash + "\"]}}");

                DeviceService.ScanCollections(device);

                var first = library.Repository.GetLibraryCollections().Single();
                Assert.Equal("First", first.Name);
                Assert.Equal(new[] { a }, first.Books);
            }
        }

        /// <summary>
        /// CopyKfxBook also copies the a.sdr folder beside the source, with its subfolders and
        /// contents, so it sits beside the target.
        /// </summary>
        [Fact]
        [Trait("Category", "Database")]
        public void TheSdrFolderFollowsAKfxBook()
        {
            using (var library = new TestLibrary())
            {
                var source = library.MakeFile(Path.Combine("device", "documents", "a.azw3"));
                library.MakeFile(Path.Combine("device", "documents", "a.sdr", "Sub", "a.azw3r"), "position");
                var target = library.MakeFile(Path.Combine("library", "LibraryBooks", "a.azw3"));

                ScanService.CopyKfxBook(source, target);

                Assert.Equal("position", File.ReadAllText(Path.Combine(library.Root, "library", "LibraryBooks", "a.sdr", "Sub", "a.azw3r")));
            }
        }

        /// <summary>
        /// Each share is a percent of Size rounded to the nearest whole number, but a nonzero share
        /// never drops below one. So 300 gives 30, 3 gives 1 instead of 0, 0 stays 0, 16 gives 2
        /// and 281 gives 28.
        /// </summary>
        [Fact]
        public void ANonzeroShareShowsAtLeastOnePercentAndFreeIsTheRest()
        {
            var device = new Device
            {
                Size = 1000,
                FreeSpace = 400,
                FilesTypeData = new FilesTypeData { MOBI = 300, PDF = 3, TXT = 0, MUSIC = 16, Others = 281 }
            };

            var shares = new FilesTypeViewModel(device);

            Assert.Equal(new[] { 30, 1, 0, 2, 28 }, new[] { shares.MOBI, shares.PDF, shares.TXT, shares.MUSIC, shares.Others });
            // FREE is what the other shares leave of 100: 100 - 30 - 1 - 0 - 2 - 28 = 39, not the
            // 40 that 400 free bytes would give, so the shares sum to 100.
            Assert.Equal(39, shares.FREE);
        }
    }
}
