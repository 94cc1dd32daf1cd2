/*
 * Wraps a domain Book so a WPF view can bind to it. Each editable property reads from and writes
 * straight through to the wrapped book, then raises change notifications through the Screen base
 * class so bound controls refresh. AuthorTitle and SeriesSeriesNumber store nothing and are
 * rebuilt on every read, so the setters of their inputs also raise notifications for them.
 * TypeBrush picks a colour brush from application resources according to the book's file type.
 * IsSelected is the only value kept on the view model rather than on the book.
 */
using Caliburn.Micro;
using Kindlian.Domain;
using System;
using System.Windows;
using System.Windows.Media;

namespace Kindlian.ViewModels
{
    public class BookViewModel : Screen
    {
        private Book _book;
        public Book Book { get => _book; set => _book = value; }
        /// <summary>
        /// Keeps the given book as the backing store; every property below reads it through Book,
        /// so one must be supplied before any of them is read.
        /// </summary>
        public BookViewModel(Domain.Book book)
        {
            this.Book = book;
        }


        #region Properties

        public string CoverPath
        {
            get
            {
                return Book.CoverPath;
            }
            set

            {
                Book.CoverPath = value;
                // Only CoverPath is notified, because no derived property here depends on it.
                NotifyOfPropertyChange(() => CoverPath);
            }
        }

        public string Author
        {
            get
            {
                return Book.Author;
            }
            set
            {
                Book.Author = value;
                // AuthorTitle is computed from Author, so it must be notified as well or a bound
                // label would keep showing the old combined text.
                NotifyOfPropertyChange(() => Author);
                NotifyOfPropertyChange(() => AuthorTitle);
            }
        }

        public string Title
        {
            get
            {
                return Book.Title;
            }
            set
            {
                Book.Title = value;
                NotifyOfPropertyChange(() => Title);
                NotifyOfPropertyChange(() => AuthorTitle);
            }
        }

        /// <summary>
        /// Read-only and rebuilt on each read. For example, Author "Ann" and Title "Rain" give "Ann
        /// - Rain", while a null or empty Author gives just "Rain".
        /// </summary>
        public string AuthorTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(Author))
                    return Author + " - " + Title;
                else
                    return Title;
            }
        }

        public string Description
        {
            get
            {
                return Book.Description;
            }
            set
            {
                Book.Description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Series
        {
            get
            {
                return Book.Series;
            }
            set
            {
                Book.Series = value;
                NotifyOfPropertyChange(() => Series);
                // SeriesSeriesNumber includes the series name, so it is refreshed alongside
                // Series.
                NotifyOfPropertyChange(() => SeriesSeriesNumber);
            }
        }

        /// <summary>
        /// A SeriesNumber of 0 means "no number": Series "Dune" gives "Dune" at 0 and "Dune #3" at
        /// 3. Any other value is printed as is, so -1 gives "Dune #-1".
        /// </summary>
        public string SeriesSeriesNumber
        {
            get
            {
                if (SeriesNumber == 0)
                    return Series;
                else
                    return String.Format("{0} #{1}", Series, SeriesNumber);
            }
        }

        public int SeriesNumber
        {
            get
            {
                return Book.SeriesNumber;
            }
            set
            {
                Book.SeriesNumber = value;
                // The combined series text also depends on the number, so both notifications are
                // raised.
                NotifyOfPropertyChange(() => SeriesNumber);
                NotifyOfPropertyChange(() => SeriesSeriesNumber);
            }
        }

        public int Rating
        {
            get
            {
                return Book.Rating;
            }
            set
            {
                Book.Rating = value;
                NotifyOfPropertyChange(() => Rating);
            }
        }
        /// <summary>
        /// IsDRM, Type, DateAdd and Size have no setters here, so this view model never raises
        /// change notifications for them.
        /// </summary>
        public bool IsDRM
        {
            get
            {
                return Book.IsDRM;
            }
        }

        public string Type
        {
            get
            {
                return Book.Type;
            }
        }
        public DateTime DateAdd => Book.DateAdd;
        public object Size
        {
            get
            {
                return Book.Size;
            }
        }



        /// <summary>
        /// The resource is looked up on each read. TryFindResource gives null for a missing key,
        /// and the as cast gives null for a resource that is not a SolidColorBrush, so callers can
        /// receive null. A null Type stays null after the ?. call and falls to the default case.
        /// </summary>
        public SolidColorBrush TypeBrush
        {
            get
            {
                // Type is upper case ("EPUB"), so it is lower-cased before matching. Type has no
                // setter here, so no change notification is ever raised for this brush.
                switch (Type?.ToLower())
                {
                    case "docx":
                        return Application.Current.TryFindResource("MahApps.Brushes.Button.Flat.Foreground") as SolidColorBrush;
                    case "doc":
                        return Application.Current.TryFindResource("MahApps.Brushes.Button.Flat.Foreground") as SolidColorBrush;
                    case "fb2":
                        return Application.Current.TryFindResource("MahApps.Brushes.Button.Flat.Foreground") as SolidColorBrush;
                    case "html":
                        return Application.Current.TryFindResource("MahApps.Brushes.AccentBase") as SolidColorBrush;
                    case "txt":
                        return Application.Current.TryFindResource("MahApps.Brushes.Button.Flat.Foreground") as SolidColorBrush;
                    case "rtf":
                        return Application.Current.TryFindResource("MahApps.Brushes.Green.Goblin") as SolidColorBrush;
                    case "cbr":
                        return Application.Current.TryFindResource("MahApps.Brushes.Accent3") as SolidColorBrush;
                    case "cbz":
                        return Application.Current.TryFindResource("MahApps.Brushes.Button.Flat.Background.Mouseover") as SolidColorBrush;
                    case "rar":
                        return Application.Current.TryFindResource("MahApps.Brushes.Green.SeaGreen") as SolidColorBrush;
                    case "zip":
                        return Application.Current.TryFindResource("MahApps.Brushes.Red.Mahogany") as SolidColorBrush;
                    case "epub":
                        return Application.Current.TryFindResource("MahApps.Brushes.Orange.Tenne") as SolidColorBrush;
                    default:
                        return Application.Current.TryFindResource("MahApps.Brushes.Virtual.FontColor") as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Selection lives only on the view model, so it is not written to the wrapped book.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        #endregion


        #region Private fields

        private string authorTitle;

        bool isSelected;

        #endregion
    }
}
