/*
 * Checks that opening the library seeds the reader table with 115 models, and that a saved book in
 * a collection is reloaded with that collection after a restart.
 */
using System.Linq;
using Kindlian.Domain;
using Xunit;

namespace Kindlian.Tests
{
    [Trait("Category", "Database")]
    public class LibraryStartTests
    {
        [Fact]
        public void LoadSeedsTheReadersAndABookStaysInItsCollectionAfterARestart()
        {
            using (var library = new TestLibrary())
            {
                var repository = library.Repository;
                Assert.Equal(115, repository.EReaders.Count);

                var book = new Book { Title = "Dune", FilePath = library.MakeFile("dune.epub"), Size = 4 };
                repository.AddBook(book);
                var collection = repository.CreateAndAddCollectionByName("Science fiction", null);
                repository.AddBookToCollection(collection, book);
                repository.Save();

                var restarted = library.Restart();
                var stored = restarted.GetBookByPath(book.FilePath);
                Assert.Equal("Dune", stored.Title);
                Assert.Equal("Science fiction", stored.Collections.Single().Name);
                // Still 115 after Restart, so loading again does not add the readers a second
                // time.
                Assert.Equal(115, restarted.EReaders.Count);
            }
        }
    }
}
