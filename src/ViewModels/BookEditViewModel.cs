/*
 * Holds an editable copy of a book's metadata for an edit view. The constructor copies each field
 * from the given BookViewModel into this object's own backing fields, so changes made through
 * these properties stay here and do not reach the BookViewModel. Each setter raises change
 * notification for binding. The four commands are public settable properties that nothing in this
 * class assigns, so they stay null until set from outside.
 */
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Properties;
using Kindlian.Views;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;


namespace Kindlian.ViewModels
{
    public class BookEditViewModel : Screen
    {
        private BookViewModel book;

        public BookViewModel BookViewModel
        {
            get { return book; }
            set { book = value; }
        }
        /// <summary>
        /// Each property assignment raises change notification. Title's setter also touches OK,
        /// which is still null at this point, hence the null-conditional call there.
        /// </summary>
        public BookEditViewModel(BookViewModel book)
        {
            BookViewModel = book;

            Title = BookViewModel.Title;
            Author = BookViewModel.Author;
            Description = BookViewModel.Description;
            CoverPath = BookViewModel.CoverPath;
            Series = BookViewModel.Series;
            SeriesNumber = BookViewModel.SeriesNumber;
            Rating = BookViewModel.Rating;
        }

        private string title;
        public string Title
        {
            get { return title; }
            // Re-evaluates whether OK can run after every title change, so the command's enabled
            // state follows the current title.
            set { title = value; NotifyOfPropertyChange(() => Title); OK?.InvalidateCanExecute(); }
        }
        private string author;

        public string Author
        {
            get { return author; }
            set { author = value; NotifyOfPropertyChange(() => Author); }
        }
        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; NotifyOfPropertyChange(() => Description); }
        }

        private string series;

        public string Series
        {
            get { return series; }
            set { series = value; NotifyOfPropertyChange(() => Series); }
        }

        private int seriesNumber;

        public int SeriesNumber
        {
            get { return seriesNumber; }
            set { seriesNumber = value; NotifyOfPropertyChange(() => SeriesNumber); }
        }

        private int rating;

        public int Rating
        {
            get { return rating; }
            set { rating = value; NotifyOfPropertyChange(() => Rating); }
        }

        private string coverPath;

        public string CoverPath
        {
            get { return coverPath; }
            set { coverPath = value; NotifyOfPropertyChange(() => CoverPath); }
        }

        /// <summary>
        /// Not copied like the other fields: it always reads through to the underlying book's
        /// current file path.
        /// </summary>
        public string FilePath => BookViewModel.Book.FilePath;


        public ICommand ImageSearch { get; set; }
        public ICommand SelectImage { get; set; }

        public ICommand Cancel { get; set; }
        public DelegateCommand OK { get; set; }



    }
}
