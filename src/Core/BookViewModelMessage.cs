/*
 * Carries a Messages value together with the BookViewModel it refers to; both are set once in the
 * constructor and never change.
 */
using Kindlian.ViewModels;

namespace Kindlian.Core
{
    public class BookViewModelMessage
    {
        public BookViewModelMessage(Messages messages, BookViewModel bookViewModel)
        {
            Messages = messages;
            BookViewModel = bookViewModel;
        }

        public Messages Messages { get; }

        public BookViewModel BookViewModel { get; }
    }
}
