/*
 * Shows a book's details and writes edits straight through to the wrapped BookViewModel. The
 * constructor subscribes to the event aggregator so Handle receives CollectionMessage instances.
 * It also builds sorted views over the book's collections and devices. Then it starts a background
 * conversion of the description whose result fills DescriptionHtml. Changing Description starts
 * another conversion, and a stale result is discarded by comparing the converted text with the
 * current description under a lock. View and edit requests are published as BookViewModelMessage
 * events for other handlers.
 */
using AlfaNetSoft.Common;
using AlfaReader.ReaderService.Models.RTF;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Views;
using System.Threading.Tasks;
using System.Windows.Data;
using System.ComponentModel;

namespace Kindlian.ViewModels
{
    public class BookInfoViewModel : Screen, IHandle<CollectionMessage>
    {
        private BookViewModel book;
        private string descriptionHtml;
        private readonly object descriptionLock = new object();

        public BookViewModel Book
        {
            get { return book; }
            set { book = value; }
        }

        public BookInfoViewModel(BookViewModel book)
        {
            IoC.Get<IEventAggregator>()?.Subscribe(this);

            Book = book;

            // Wraps each domain collection in a CollectionViewModel. Live sorting keeps the view
            // ordered by Name as names change, with items grouped by GroupName.
            CollectionsViewModels = new SynchronizingCollectionCore<CollectionViewModel, Domain.Collection>(Book.Book.Collections, (c) => new CollectionViewModel(c));

            Collections = new CollectionViewSource() { Source = CollectionsViewModels };
            Collections.IsLiveSortingRequested = true;
            Collections.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            Collections.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));

            Devices = new CollectionViewSource() { Source = Book.Book.Devices };
            Devices.IsLiveSortingRequested = true;
            Devices.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Captured before the task starts, so the comparison inside it checks whether the
            // description is still the one that was converted.
            var description = Description;
            Task.Run(() =>
            {
                // A conversion finishing after a newer description was set is dropped.
                var html = new RtfConverter().ConvertHTMLtoRTF(description);
                // The comparison and the assignment run together under the lock, so two
                // conversions finishing at once cannot interleave between the check and the store.
                lock (descriptionLock) if (description == Description) DescriptionHtml = html;
            });

        }

        /// <summary>
        /// Unlike the edit view model, these setters write directly to the wrapped BookViewModel,
        /// so changes apply immediately.
        /// </summary>
        public string Title
        {
            get { return Book.Title; }
            set { Book.Title = value; NotifyOfPropertyChange(() => Title); }
        }

        public string Author
        {
            get { return Book.Author; }
            set { Book.Author = value; NotifyOfPropertyChange(() => Author); }
        }

        public string CoverPath
        {
            get { return Book.CoverPath; }
            set { Book.CoverPath = value; NotifyOfPropertyChange(() => CoverPath); }
        }

        public string Series
        {
            get { return Book.Series; }
            set { Book.Series = value; NotifyOfPropertyChange(() => Series); }
        }

        public int SeriesNumber
        {
            get { return Book.SeriesNumber; }
            set { Book.SeriesNumber = value; NotifyOfPropertyChange(() => SeriesNumber); }
        }

        public int Rating
        {
            get { return Book.Rating; }
            set { Book.Rating = value; NotifyOfPropertyChange(() => Rating); }
        }

        public bool IsDRM => Book.IsDRM;

        /// <summary>
        /// Joins Book.Type and Book.Size with a comma, formatting the size with the "fs" format of
        /// FileSizeFormatProvider.
        /// </summary>
        public string TypeSize => $"{Book.Type}, {string.Format(new FileSizeFormatProvider(), "{0:fs}", Book.Size)}";

        public string Description
        {
            get { return Book.Description; }
            // Each assignment starts its own conversion. Only the one whose input still equals
            // Description when it finishes updates DescriptionHtml, so a slow, older conversion
            // cannot overwrite a newer one.
            set { Book.Description = value; NotifyOfPropertyChange(() => Description); Task.Run(() => { var html = new RtfConverter().ConvertHTMLtoRTF(value); lock (descriptionLock) if (value == Description) DescriptionHtml = html; }); }
        }

        public string DescriptionHtml
        {
            get => descriptionHtml;
            set { descriptionHtml = value; NotifyOfPropertyChange(() => DescriptionHtml); }
        }

        public SynchronizingCollectionCore<CollectionViewModel, Domain.Collection> CollectionsViewModels { get; private set; }

        public CollectionViewSource Collections { get; private set; }

        public CollectionViewSource Devices { get; private set; }

        /// <summary>
        /// Acts only on RemoveBookFromCollection and ignores every other message kind. It removes
        /// this book from the named collection, saves the repository, then asks for the book list
        /// to be refreshed.
        /// </summary>
        public void Handle(CollectionMessage message)
        {
            if (message.Messages == Messages.RemoveBookFromCollection)
            {
                IoC.Get<IKindlianRepository>().RemoveBookFromCollection(Book.Book, message.Collection);
                IoC.Get<IKindlianRepository>().Save();
                IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.RefreshBooksView);
            }
        }

        public void ViewBook()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new BookViewModelMessage( Messages.ViewBook, Book));
        }

        public void EditBook()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new BookViewModelMessage(Messages.EditBook, Book));
        }

    }
}
