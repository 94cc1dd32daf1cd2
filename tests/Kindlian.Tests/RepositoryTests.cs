/*
 * Tests the repository's rules for books, collections, devices and the reader table against a real
 * database opened through TestLibrary. Each test changes state through the repository and calls
 * Save where storage matters. It then checks the live objects or a fresh repository from Restart,
 * so a check that passes after Restart shows the change was stored. Device tests create files
 * under the device folder because device links are built from actual file paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Caliburn.Micro;
using Kindlian.Controllers;
using Kindlian.Core;
using Kindlian.Domain;
using Xunit;

namespace Kindlian.Tests
{
    [Trait("Category", "Database")]
    public class RepositoryTests
    {
        /// <summary>
        /// Records that UpdateStatistic was published; the ManualResetEventSlim lets the test block
        /// until the message arrives instead of checking at once.
        /// </summary>
        private class StatisticListener : IHandle<Messages>
        {
            public readonly ManualResetEventSlim Updated = new ManualResetEventSlim();

            public void Handle(Messages message)
            {
                if (message == Messages.UpdateStatistic)
                    Updated.Set();
            }
        }

        /// <summary>
        /// Uses the path MakeFile returns, so the book points at a real file; the title is the file
        /// name without its extension.
        /// </summary>
        private static Book NewBook(TestLibrary library, string relativePath)
        {
            return new Book { Title = Path.GetFileNameWithoutExtension(relativePath), FilePath = library.MakeFile(relativePath), Size = 4 };
        }


        /// <summary>
        /// HasChanges turns true on AddBook and false again after Save, and Save must lead to an
        /// UpdateStatistic message within 10 seconds.
        /// </summary>
        [Fact]
        public void SaveWritesChangesAndPublishesTheStatistics()
        {
            using (var library = new TestLibrary())
            {
                var listener = new StatisticListener();
                IoC.Get<IEventAggregator>().Subscribe(listener);
                var controller = IoC.Get<IEntityController>();
                Assert.False(controller.HasChanges);

                library.Repository.AddBook(NewBook(library, "a.mobi"));
                Assert.True(controller.HasChanges);
                library.Repository.Save();

                Assert.False(controller.HasChanges);
                Assert.True(listener.Updated.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void TheReaderTableIsSeededOnceWithUniquePrefixes()
        {
            using (var library = new TestLibrary())
            {
                var readers = library.Restart().EReaders;

                Assert.Equal(115, readers.Count);
                // Prefixes are compared upper-cased, so no two readers share a prefix even
                // ignoring case.
                Assert.Equal(readers.Count, readers.Select(r => r.SerialPrefix.ToUpperInvariant()).Distinct().Count());
                Assert.All(readers, r => Assert.False(string.IsNullOrWhiteSpace(r.Name)));
            }
        }

        /// <summary>
        /// Adding the same book twice keeps one copy, and the path lookup ignores case.
        /// CheckFileInLibrary resolves the "." segment, and CheckFileNameInLibrary matches
        /// dune.MOBI in another folder by name alone, ignoring case.
        /// </summary>
        [Fact]
        public void BooksAreFoundByPathAndByFileNameAndRemoved()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var book = NewBook(library, Path.Combine("Books", "Dune.mobi"));
                repository.AddBook(book);
                repository.AddBook(book);

                Assert.Single(repository.Books);
                Assert.Same(book, repository.GetBookByPath(book.FilePath.ToUpperInvariant()));
                Assert.Same(book, repository.CheckFilePathInLibrary(book.FilePath));
                var relative = Path.Combine(Path.GetDirectoryName(book.FilePath), ".", "Dune.mobi");
                Assert.Same(book, repository.CheckFileInLibrary(relative));
                Assert.Same(book, repository.CheckFileNameInLibrary(new SchwabenCode.QuickIO.QuickIOFileInfo(Path.Combine(library.Root, "elsewhere", "dune.MOBI"))));

                // The removal reaches the store only through Save, which the lookup after Restart
                // confirms.
                repository.RemoveBook(book);
                repository.Save();
                Assert.Null(library.Restart().GetBookByPath(book.FilePath));
            }
        }

        /// <summary>
        /// Collection names are unique ignoring case: FICTION returns the existing Fiction and a
        /// blank name becomes DEFAULT_COLLECTION. AddCollection with "fiction" adds nothing, which
        /// leaves two library collections.
        /// </summary>
        [Fact]
        public void CollectionNamesAreUniqueWithoutCaseAndBlankNamesGetTheDefault()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var fiction = repository.CreateAndAddCollectionByName("Fiction", null);

                Assert.Same(fiction, repository.CreateAndAddCollectionByName("FICTION", null));
                Assert.Equal(MESSAGES.DEFAULT_COLLECTION, repository.CreateAndAddCollectionByName("  ", null).Name);
                repository.AddCollection(new Collection { Name = "fiction" }, null);
                Assert.Equal(2, repository.GetLibraryCollections().Count());

                // A device collection with the same name is a separate object and does not appear
                // among the library collections.
                var device = library.NewDevice("B0D4000000000001");
                var onDevice = repository.CreateAndAddCollectionByName("Fiction", device);
                Assert.NotSame(fiction, onDevice);
                Assert.DoesNotContain(onDevice, repository.GetLibraryCollections());

                repository.RemoveCollection(fiction);
                repository.Save();
                Assert.DoesNotContain(library.Restart().GetLibraryCollections(), c => c.Name == "Fiction");
            }
        }

        /// <summary>
        /// With the last argument true, AddBooksToCollection moves the book: it leaves the library
        /// collection First but stays in the device collection On device.
        /// </summary>
        [Fact]
        public void MovingABookClearsOtherLibraryCollectionsButNotDeviceCollections()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var book = NewBook(library, "a.mobi");
                repository.AddBook(book);
                var first = repository.CreateAndAddCollectionByName("First", null);
                var second = repository.CreateAndAddCollectionByName("Second", null);
                var device = library.NewDevice("B0D4000000000002");
                var onDevice = repository.CreateAndAddCollectionByName("On device", device);
                repository.AddBookToCollection(first, book);
                repository.AddBookToCollection(onDevice, book);
                repository.Save();

                repository.AddBooksToCollection(second, new[] { book }, true);
                repository.Save();

                Assert.Equal(new[] { "On device", "Second" }, book.Collections.Select(c => c.Name).OrderBy(n => n));

                // Adding to or removing from one collection at a time leaves the book's other
                // memberships unchanged.
                repository.AddBookToCollection(first, book);
                repository.RemoveBookFromCollection(book, second);
                repository.Save();
                Assert.Equal(new[] { "First", "On device" }, book.Collections.Select(c => c.Name).OrderBy(n => n));
            }
        }

        /// <summary>
        /// Cloning a library collection returns the same-named collection itself, so no second
        /// collection appears and the book count stays at two.
        /// </summary>
        [Fact]
        public void CloningACollectionMergesIntoTheSameNamedCollection()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var a = NewBook(library, "a.mobi");
                var b = NewBook(library, "b.mobi");
                repository.AddBook(a);
                repository.AddBook(b);
                var source = repository.CreateAndAddCollectionByName("Favourites", null);
                repository.AddBookToCollection(source, a);
                repository.AddBookToCollection(source, b);

                var clone = repository.CloneCollection(source);

                Assert.Same(source, clone);
                Assert.Equal(2, clone.Books.Count);
                Assert.Single(repository.GetLibraryCollections());
            }
        }

        /// <summary>
        /// FilesTypeData survives a restart, and lookup by letter returns a sequence. Lookup by
        /// serial is case-sensitive, so the lower-case serial finds nothing.
        /// </summary>
        [Fact]
        public void DevicesAreFoundBySerialAndLetterAndKeepTheirFileFigures()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var device = library.NewDevice("B0D4000000000003");
                device.FilesTypeData = new FilesTypeData { MOBI = 300, MOBICount = 3, PDF = 20, PDFCount = 1, Others = 7 };
                repository.Save();

                var restarted = library.Restart();
                var stored = restarted.GetDeviceBySerial("B0D4000000000003");
                Assert.Equal(300UL, stored.FilesTypeData.MOBI);
                Assert.Equal(3, stored.FilesTypeData.MOBICount);
                Assert.Equal(7UL, stored.FilesTypeData.Others);
                Assert.Same(stored, restarted.GetDeviceByLetter(device.Letter).Single());
                Assert.Null(restarted.GetDeviceBySerial("b0d4000000000003"));

                restarted.DeleteDevice(stored);
                restarted.Save();
                Assert.Empty(library.Restart().Devices);
            }
        }

        /// <summary>
        /// The longest matching prefix wins and matching ignores case: zqx123 picks ZQX over ZQ,
        /// and ZQ9 picks ZQ. An empty or unmatched serial falls back to the first reader in the
        /// table.
        /// </summary>
        [Fact]
        public void TheLongestMatchingPrefixChoosesTheReader()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var shorter = new EReader { SerialPrefix = "ZQ", Name = "Short" };
                var longer = new EReader { SerialPrefix = "ZQX", Name = "Long" };
                repository.EReaders.Add(shorter);
                repository.EReaders.Add(longer);

                Assert.Same(longer, repository.GetEReaderByPrefix("zqx123"));
                Assert.Same(shorter, repository.GetEReaderByPrefix("ZQ9"));
                Assert.Same(repository.EReaders.First(), repository.GetEReaderByPrefix(""));
                Assert.Same(repository.EReaders.First(), repository.GetEReaderByPrefix("#unknown"));
            }
        }

        /// <summary>
        /// The hash is taken of the device-relative path placed under /mnt/us with forward slashes,
        /// so Letter/documents/Sub/a.mobi becomes /mnt/us/documents/Sub/a.mobi.
        /// </summary>
        [Fact]
        public void ABookOnADeviceGetsTheKindleHashOfItsDevicePath()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var device = library.NewDevice("B0D4000000000004");
                var book = NewBook(library, "a.mobi");
                repository.AddBook(book);
                var onDevice = Path.Combine(device.Letter, "documents", "Sub", "a.mobi");
                Directory.CreateDirectory(Path.GetDirectoryName(onDevice));
                File.WriteAllText(onDevice, "book");

                repository.AddBookToDevice(device, null, book, onDevice);

                string expected;
                using (var sha1 = SHA1.Create())
                {
                    var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes("/mnt/us/documents/Sub/a.mobi"));
                    expected = "fs_" + string.Concat(hash.Select(x => x.ToString("x2")));
                }
                var deviceBook = device.DeviceBooks.Single();
                Assert.Equal(expected, deviceBook.KindleHashValue);
                Assert.Same(book, repository.FindBookOnDeviceByPath(device, new SchwabenCode.QuickIO.QuickIOFileInfo(onDevice)));
            }
        }

        /// <summary>
        /// A second AddBookToDevice for the same file adds no second device link; it only puts the
        /// book into the given collection.
        /// </summary>
        [Fact]
        public void ASecondCopyToTheDeviceOnlyChangesCollections()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var device = library.NewDevice("B0D4000000000005");
                var book = NewBook(library, "a.mobi");
                repository.AddBook(book);
                var onDevice = library.MakeFile(Path.Combine("device-B0D4000000000005", "documents", "a.mobi"));
                var collection = repository.CreateAndAddCollectionByName("Read later", device);

                repository.AddBookToDevice(device, null, book, onDevice);
                repository.AddBookToDevice(device, collection, book, onDevice);
                repository.Save();

                Assert.Single(device.DeviceBooks);
                Assert.Contains(book, collection.Books);
                Assert.Equal(new[] { device }, book.Devices);
            }
        }

        /// <summary>
        /// CheckDeviceBookFileExists returns whether the linked file exists, together with its
        /// path. RemoveBookFromDevice drops the link and takes the book out of every collection on
        /// that device, which a restart confirms.
        /// </summary>
        [Fact]
        public void ADeviceBookExistsWhileItsFileIsThereAndIsRemovedWithIt()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                var device = library.NewDevice("B0D4000000000006");
                var book = NewBook(library, "a.mobi");
                repository.AddBook(book);
                var onDevice = library.MakeFile(Path.Combine("device-B0D4000000000006", "documents", "a.mobi"));
                var collection = repository.CreateAndAddCollectionByName("Read later", device);
                var other = repository.CreateAndAddCollectionByName("Favourites", device);
                repository.AddBookToDevice(device, collection, book, onDevice);
                repository.AddBookToDevice(device, other, book, onDevice);
                repository.Save();

                var found = repository.CheckDeviceBookFileExists(device, book);
                Assert.True(found.Item1);
                Assert.Equal(onDevice, found.Item2);

                File.Delete(onDevice);
                Assert.False(repository.CheckDeviceBookFileExists(device, book).Item1);

                repository.RemoveBookFromDevice(book, device);
                repository.Save();
                Assert.Empty(device.DeviceBooks);
                Assert.DoesNotContain(book, collection.Books);
                Assert.DoesNotContain(book, other.Books);
                Assert.Empty(library.Restart().GetDeviceBySerial("B0D4000000000006").DeviceBooks);
            }
        }
    }
}
