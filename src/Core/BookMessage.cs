/*
 * Pairs a Messages value with the Book it concerns; both are fixed at construction and read-only
 * afterwards.
 */
using Kindlian.Domain;

namespace Kindlian.Core
{
    public class BookMessage
    {
        public BookMessage(Messages messages, Book book)
        {
            Messages = messages;
            Book = book;
        }

        public Messages Messages { get; }

        public Book Book { get; }
    }
}
