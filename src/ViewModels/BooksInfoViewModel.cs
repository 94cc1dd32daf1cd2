using System.Collections.ObjectModel;
using Caliburn.Micro;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Details pane for a multiple selection: lists the selected books (BooksInfoView).
    /// </summary>
    public class BooksInfoViewModel : Screen
    {
        public BooksInfoViewModel(ObservableCollection<BookViewModel> books)
        {
            Books = books;
        }

        public ObservableCollection<BookViewModel> Books { get; }
    }
}
