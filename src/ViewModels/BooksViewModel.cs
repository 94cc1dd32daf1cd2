/*
 * Backs the book list: it wraps the repository's books in view models and shows them through a
 * CollectionViewSource that is sorted, filtered and tracks the current item. It also tracks the
 * selected books, device and collection. Event-aggregator messages and UI commands change the
 * filter state, add books or remove them from the library, a device or a collection. Books are
 * added by drag-and-drop, the file dialog, OPDS downloads or a collection import. Adding runs on a
 * background task that can convert each file, copies it into the book directory, scans it and
 * saves the repository once at the end. The detail pane switches between a single-book view and a
 * multi-selection summary, and its width is kept in application settings.
 */
using AlfaReader.OPDS.Core;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Kindlian.Controls;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.FormatConverters;
using Kindlian.Helpers;
using Kindlian.Properties;
using Kindlian.Strings;
using MahApps.Metro.Controls.Dialogs;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SchwabenCode.QuickIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Kindlian.ViewModels
{
    using Strings = Kindlian.Strings.Strings;

    /// <summary>
    /// Receives five message types from the event aggregator it subscribes to in the constructor,
    /// and is the drop target for files dragged onto the list. The filter state (SearchText,
    /// SelectedCollection, SelectedDevice, ShowIsDownloaded, ShowUncategarized) only takes effect
    /// through Books_Filter. After changing it, Books.View must be refreshed for the list to
    /// follow.
    /// </summary>
    public class BooksViewModel : Screen, IHandle<CollectionMessage>, IHandle<Messages>, IHandle<AlfaReader.OPDS.Core.FileMessage>, IDropTarget, IHandle<BookViewModelMessage>, IHandle<FilesMessage>
    {
        #region Members

        /// <summary>
        /// Resolved once in the constructor. It supplies the Book list, the device and collection
        /// links changed here, and Save, which the add and remove paths call once after their
        /// loops.
        /// </summary>
        private IKindlianRepository KindlianRepository { get; set; }

        /// <summary>
        /// Name of the view template currently shown; SetView derives it from the stored view
        /// index.
        /// </summary>
        private string viewContext;

        private string searchText;

        /// <summary>
        /// Null means no collection filter; Remove and Books_Filter branch on it.
        /// </summary>
        private Collection selectedCollection;

        /// <summary>
        /// Null means the library itself rather than a device. Removal routing and the device
        /// command both depend on it.
        /// </summary>
        private DeviceViewModel selectedDevice;

        /// <summary>
        /// Summary for a multi-selection. It is built once over SelectedItems, so it follows the
        /// same live collection.
        /// </summary>
        private BooksInfoViewModel _booksInfoViewModel;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Order matters here. SelectedItems must exist before BooksInfoViewModel is built on it.
        /// The commands touched by UpdateButtons are created lazily, so SetView at the end is what
        /// creates them first.
        /// </summary>
        public BooksViewModel()
        {
            // Default that stays in place if the stored view index is neither 0 nor 1.
            viewContext = Strings.cover;
            selectedItems = new ObservableCollection<BookViewModel>();
            MessageQueue = new SnackbarMessageQueue(TimeSpan.FromSeconds(2));
            IoC.Get<IEventAggregator>()?.Subscribe(this);

            KindlianRepository = IoC.Get<IKindlianRepository>();

            // Hooked to the Changing event, so the handler reads the incoming value from
            // e.NewValue before the setting is stored.
            Settings.Default.SettingChanging += Default_SettingChanging;

            #region Init Books

            Books = new CollectionViewSource();
            // The factory lambda wraps each repository Book in a BookViewModel. The view's items
            // are these wrappers, which the cast in Books_Filter relies on.
            BooksViewModels = new SynchronizingCollectionCore<BookViewModel, Book>(KindlianRepository.Books,
                b => new BookViewModel(b));
            // Asks the view to re-sort items when their sorted properties change, not only on an
            // explicit refresh.
            Books.IsLiveSortingRequested = true;
            Books.Source = BooksViewModels;

            // Restores the initial sort from the saved column layout, a JSON list of ColumnInfo.
            if (!String.IsNullOrEmpty(Settings.Default.ColumnsSettings))
            {
                var list = new ObservableCollection<ColumnInfo>(JsonConvert.DeserializeObject<List<ColumnInfo>>(Settings.Default.ColumnsSettings));
                // ColumnInfo is a value type, so FirstOrDefault returns a default ColumnInfo
                // rather than null when no column has a direction. sc is then non-null, and it is
                // the SortDirection check on the next line that skips the sort. Example: [Title
                // with no direction, Author Ascending] adds one ascending sort on Author's
                // PropertyPath.
                ColumnInfo? sc = list.FirstOrDefault(c => c.SortDirection != null);
                if (sc != null && sc.Value.SortDirection != null)
                    Books.SortDescriptions.Add(new SortDescription(sc.Value.PropertyPath, sc.Value.SortDirection.Value));
            }
            Books.View.Filter += Books_Filter;
            // Moving the current item publishes ShowBookInfo for its book.
            Books.View.CurrentChanged += View_CurrentChanged;

            // Selection changes refresh command state and may swap the detail pane to the summary.
            SelectedItems.CollectionChanged += SelectedBookViewModels_CollectionChanged;

            #endregion Init Books

            BooksInfoViewModel = new BooksInfoViewModel(SelectedItems);
            SetView();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Selecting the first visible book raises CurrentChanged, which publishes that book's
            // info once the screen is initialized.
            Books.View.MoveCurrentToFirst();
        }

        #endregion Constructors

        #region Propertys

        public BooksInfoViewModel BooksInfoViewModel
        {
            get => _booksInfoViewModel;
            set => _booksInfoViewModel = value;
        }

        private void SelectedBookViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Switches to the shared summary as soon as two or more books are selected. Going back
            // to one book does not switch back here; that happens in the SelectedBookViewModel
            // setter when details are enabled.
            if (!(BookInfoViewModel is BooksInfoViewModel) && SelectedItems.Count > 1)
            {
                BookInfoViewModel = BooksInfoViewModel;
            }
            UpdateButtons();
        }

        public int SelectedIndexView
        {
            get => Settings.Default.SelectedIndexView;

            set
            {
                // Persisted in settings; writing it re-derives ViewContext at once.
                Settings.Default.SelectedIndexView = value;
                SetView();
            }
        }

        private void SetView()
        {
            // 0 selects the list template and 1 the cover template; any other value keeps the
            // current ViewContext.
            switch (Settings.Default.SelectedIndexView)
            {
                case 0: ViewContext = Strings.list; break;

                case 1: ViewContext = Strings.cover; break;
            }
        }

        void BooksViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    Books.View?.Refresh();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    Books.View?.Refresh();
                    break;
            }
        }

        private void View_CurrentChanged(object sender, System.EventArgs e)
        {
            // When the current position moves off the items, CurrentItem is null and nothing is
            // published.
            if (Books.View.CurrentItem is BookViewModel currentItem)
            {
                IoC.Get<IEventAggregator>().PublishOnUIThread(new BookMessage(Messages.ShowBookInfo, currentItem.Book));
            }
        }

        public string ViewContext
        {
            get => viewContext;

            set
            {
                viewContext = value;
                NotifyOfPropertyChange(() => ViewContext);
                // Command availability may depend on the view, so it is re-queried after every
                // change.
                UpdateButtons();
            }
        }

        public string SearchText
        {
            get => searchText;

            set
            {
                searchText = value;
                // Re-runs the filter immediately. A non-blank value overrides any collection or
                // device selection there.
                Books.View.Refresh();
            }
        }

        public Collection SelectedCollection
        {
            get => selectedCollection;

            set
            {
                selectedCollection = value;
                NotifyOfPropertyChange(() => SelectedCollection);
            }
        }

        public DeviceViewModel SelectedDevice
        {
            get => selectedDevice;

            set
            {
                selectedDevice = value;
                NotifyOfPropertyChange(() => SelectedDevice);
                // Device removal is only enabled with a device selected, so commands are
                // re-queried here.
                UpdateButtons();
            }
        }

        /// <summary>
        /// Holds one of three values: a BookInfoViewModel for one book, the shared
        /// BooksInfoViewModel for a multi-selection, or null when details are hidden.
        /// </summary>
        private Screen bookInfoViewModel;

        public Screen BookInfoViewModel
        {
            get => bookInfoViewModel;
            set
            {
                bookInfoViewModel = value;
                NotifyOfPropertyChange(() => BookInfoViewModel);
            }
        }

        /// <summary>
        /// Computed with no setter; UpdateButtons raises its change notification.
        /// </summary>
        public bool IsDevice => SelectedDevice != null;

        public bool IsCollection => SelectedCollection != null;

        private BookViewModel selectedBookViewModel;

        public BookViewModel SelectedBookViewModel
        {
            get => selectedBookViewModel;
            set
            {
                selectedBookViewModel = value;
                NotifyOfPropertyChange(() => SelectedBookViewModel);
                UpdateButtons();

                // With details off, the selection is stored but no info view model is built.
                // Turning the setting on later builds one through ShowBookInfo.
                if (Settings.Default.IsShowBooksDetails)
                {
                    if (selectedBookViewModel != null)
                    {
                        BookInfoViewModel = new BookInfoViewModel(selectedBookViewModel);
                    }
                    else
                    {
                        BookInfoViewModel = null;
                    }
                }
            }
        }

        private void Default_SettingChanging(object sender, SettingChangingEventArgs e)
        {
            // Only this setting is handled, and the cast assumes it holds a bool.
            if (e.SettingName == Strings.IsShowBooksDetails)
            {
                if ((bool)e.NewValue)
                {
                    ShowBookInfo();
                }
                else
                {
                    HideBookInfoView();
                }
            }
        }

        public void HideBookInfoView()
        {
            // Saves the current pixel width before collapsing, so ShowBookInfo can restore it. The
            // minimum is cleared so it does not conflict with the zero width.
            Settings.Default.BacupBookInfoWidth = Settings.Default.BookInfoWidth.Value;
            Settings.Default.BookInfoMinWidth = 0;
            Settings.Default.BookInfoWidth = new GridLength(0);
            BookInfoViewModel = null;
        }

        public void ShowBookInfo()
        {
            // Restores the saved width in pixels with a 270 minimum. The info view model is built
            // for the last selected book, which may be null.
            Settings.Default.BookInfoWidth = new GridLength(Settings.Default.BacupBookInfoWidth, GridUnitType.Pixel);
            Settings.Default.BookInfoMinWidth = 270;
            BookInfoViewModel = new BookInfoViewModel(selectedBookViewModel);
        }

        /// <summary>
        /// Shared with BooksInfoViewModel and read by the command checks. The removal loops iterate
        /// a ToList copy of it.
        /// </summary>
        private ObservableCollection<BookViewModel> selectedItems;
        public ObservableCollection<BookViewModel> SelectedItems
        {
            get => selectedItems;
            set => selectedItems = value;
        }

        #endregion Propertys

        #region Filter

        /// <summary>
        /// Rules are checked in order. ShowIsDownloaded wins and keeps only downloaded books. Next,
        /// a non-blank SearchText matches title or author. With no collection, a selected device
        /// keeps books on it; with ShowUncategarized, only those not in that device's collections.
        /// With neither collection nor device, all books show, or only those in no collection. With
        /// a collection, books must be in it, and on the device if one is selected.
        /// </summary>
        private bool Books_Filter(object sender)
        {
            if (!(sender is BookViewModel bookViewModel))
                return false;

            if (ShowIsDownloaded)
                return bookViewModel.Book.IsDownloaded;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // These setters raise notifications and re-query commands for every item the
                // filter visits while a search is active.
                SelectedCollection = null;
                SelectedDevice = null;
                // Both sides are lowered, so title "War and Peace" matches search "PEACE".
                return bookViewModel.Title.ToLower().Contains(SearchText.ToLower()) || bookViewModel.Author.ToLower().Contains(SearchText.ToLower());
            }
            else if (SelectedCollection == null)
            {
                if (SelectedDevice != null)
                {
                    if (ShowUncategarized)
                    {
                        // Only collections tied to the selected device count. A book on the device
                        // whose only collection belongs to another device still shows as
                        // uncategorized here.
                        if (bookViewModel.Book.Devices.Contains(SelectedDevice.Device) && !bookViewModel.Book.Collections.Any(c => c.Device != null && c.Device.Equals(SelectedDevice.Device)))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (bookViewModel.Book.Devices.Contains(SelectedDevice.Device))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (ShowUncategarized)
                    {
                        // With no device, uncategorized means the book belongs to no collection at
                        // all.
                        if (!bookViewModel.Book.Collections.Any())
                            return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else if (bookViewModel.Book.Collections.Contains(SelectedCollection))
            {
                if (SelectedDevice != null)
                {
                    if (bookViewModel.Book.Devices.Contains(SelectedDevice.Device))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            // Reached by every case not accepted above, such as a selected collection that does
            // not contain the book.
            return false;
        }

        #endregion Filter

        #region Drag Drop

        private CollectionViewSource books;

        /// <summary>
        /// The view bound by the list. Its View carries the filter, the sort and the current item.
        /// </summary>
        public CollectionViewSource Books
        {
            get => books;

            set => books = value;
        }

        private SynchronizingCollectionCore<BookViewModel, Book> booksViewModels;

        public SynchronizingCollectionCore<BookViewModel, Book> BooksViewModels
        {
            get => booksViewModels;

            private set => booksViewModels = value;
        }

        /// <summary>
        /// Accepts any drag as a copy with a highlight; the data is only examined on drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Copy;
        }

        public void Drop(IDropInfo dropInfo)
        {
            // A null result and an empty list both lead to no action.
            var files = IOHelper.GetFilesFromDropData(dropInfo.Data);
            if (files != null && !files.Any())
                return;
            if (files != null)
                AddBooksTaskAsync(files, false);
        }

        /// <summary>
        /// async void: runs AddBooksTask on a pool thread, then refreshes the view and clears
        /// IsBusy on the calling context. SelectedDevice is read when the task starts, so every
        /// file in the batch goes to that device.
        /// </summary>
        private async void AddBooksTaskAsync(IEnumerable<string> files, bool isDownloaded, Collection collection = null)
        {
            IsBusy = true;
            await Task.Factory.StartNew(() => AddBooksTask(files, SelectedDevice, isDownloaded, collection));
            Books.View?.Refresh();
            IsBusy = false;
        }

        /// <summary>
        /// For each file: skip it if it is already in the library, optionally convert it, copy it
        /// into the book directory, scan it into a Book, link it to the collection, register it and
        /// copy it to the device. One file's failure is shown and the loop moves on. The repository
        /// is saved once after all files.
        /// </summary>
        public void AddBooksTask(IEnumerable<string> files, DeviceViewModel device, bool isDownloaded, Collection collection = null)
        {
            // Materialized once so the count and the loop see the same files. fileDo is the
            // 1-based position passed with fileCount to the progress message.
            var fileList = files.ToList();
            int fileCount = fileList.Count();

            int fileDo = 0;
            foreach (var fileItem in fileList)
            {
                var file = fileItem;
                fileDo++;

                try
                {
                    // The library copy keeps the source file name, so duplicates are detected by
                    // destination path. Example: "D:\in\a.mobi" maps to "a.mobi" inside the book
                    // directory.
                    var destFile = Path.Combine(IOHelper.KindlianBookDirectory, Path.GetFileName(file));

                    if (CheckInLibrary(destFile))
                        continue;

                    Book book;
                    // Three outcomes when converting. An existing sibling with the epub extension
                    // is used instead of the source. Files the converter accepts are converted.
                    // All others fall through and are copied unchanged.
                    if (Settings.Default.IsConvertBooks)
                    {
                        var cfile = Path.ChangeExtension(file, Strings.epub);
                        if (!File.Exists(cfile))
                        {
                            var fileExtension = Path.GetExtension(file);
                            var converter = new MobiBookFormatConverter();

                            if (!string.IsNullOrEmpty(fileExtension) && converter.InputExtension.Contains(fileExtension.ToLower()))
                            {
                                // The library name takes the epub extension, so the duplicate
                                // check is repeated for the converted name.
                                destFile = Path.ChangeExtension(destFile, Strings.epub);

                                if (CheckInLibrary(destFile))
                                    continue;

                                SnackMessage = Kindlian.Strings.Strings.ConvertBook;
                                // Result blocks this worker thread until the conversion finishes.
                                var task = converter.ConvertAsync(file);

                                // Success needs both an existing output file and an empty
                                // converter log. The output is moved (copied, then deleted) into
                                // the book directory and file is repointed there. The later copy
                                // step then sees file equal to destFile and skips.
                                if (File.Exists(task.Result) && converter.Log.Length == 0)
                                {
                                    var cpath = task.Result;

                                    SnackMessage = string.Format(Kindlian.Strings.Strings.CopiyingBooks, fileDo, fileCount);
                                    QuickIOFile.CopyToDirectory(cpath, IOHelper.KindlianBookDirectory, null, true);
                                    QuickIOFile.Delete(cpath);

                                    file = Path.Combine(IOHelper.KindlianBookDirectory, Path.GetFileName(cpath));
                                }
                                else
                                {
                                    // On failure, a file beside the source with the txt extension
                                    // is deleted before the log is shown, and this file is
                                    // skipped.
                                    var lp = Path.ChangeExtension(file, Strings.txt);
                                    if (File.Exists(lp))

                                    {
                                        File.Delete(lp);
                                    }
                                    Kindlian.Core.ShowMessage.ShowError(converter.Log.ToString(), Kindlian.Strings.Strings.ConvertError).AsResult();
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Example: "D:\in\a.mobi" with "D:\in\a.epub" present becomes source
                            // "D:\in\a.epub" and destination "a.epub" in the book directory, with
                            // no conversion.
                            destFile = Path.ChangeExtension(destFile, Strings.epub);
                            file = cfile;
                        }
                    }

                    // Compared case-insensitively. The copy is skipped when the file already is
                    // the library copy, as after a conversion.
                    if (!string.Equals(file, destFile, StringComparison.OrdinalIgnoreCase))
                    {
                        SnackMessage = string.Format(Kindlian.Strings.Strings.CopiyingBooks, fileDo, fileCount);
                        QuickIOFile.CopyToDirectory(file, IOHelper.KindlianBookDirectory, null, true);
                    }

                    // Scanning only runs when a library copy exists under the expected name.
                    if (!File.Exists(destFile))
                        continue;

                    book = IoC.Get<Services.IScanService>().ScanFile(destFile);
                    book.IsDownloaded = isDownloaded;

                    // Linked to the collection before AddBook, so the Book is registered with its
                    // collection link already set.
                    if (collection != null)
                        collection.Books.Add(book);

                    KindlianRepository.AddBook(book);

                    // Runs after registration and receives the collection, so the device copy
                    // follows the same collection.
                    if (device != null)
                        Services.DeviceService.CopyFileToDevice(device.Device, collection, destFile, false);
                }
                catch (Exception ex)
                {
                    Kindlian.Core.ShowMessage.ShowError(ex.Message).AsResult();
                }
            }
            KindlianRepository.Save();
        }

        /// <summary>
        /// Returns true and queues a snackbar message when the repository already has a book at
        /// this path. Callers pass the library destination, not the source path.
        /// </summary>
        private bool CheckInLibrary(string file)
        {
            if (KindlianRepository.CheckFilePathInLibrary(file) != null)
            {
                ShowSyncTopMessage(Kindlian.Strings.Strings.BookExistsInLibrary);
                return true;
            }

            return false;
        }

        private void AddBooks()
        {
            // Nothing happens when the dialog returns no files.
            var files = IOHelper.OpenFileDialog();
            if (files.Any())
                AddBooksTaskAsync(files, false);
        }

        #endregion Drag Drop

        /// <summary>
        /// Progress text written by the add worker for each file.
        /// </summary>
        private string snackMessage;

        public string SnackMessage
        {
            get => snackMessage;
            set
            {
                snackMessage = value;
                NotifyOfPropertyChange(() => SnackMessage);
            }
        }

        private bool isBusy;

        /// <summary>
        /// Set around background add and removal work, so the view can show a busy state.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        #region Remove

        public void PreviewKeyDown(KeyEventArgs key)
        {
            // The Delete key follows the same routing as Remove.
            if (key.Key == Key.Delete)
            {
                Remove();
            }
        }

        /// <summary>
        /// Routes by selection. Library only asks to delete from the library; device only asks to
        /// remove from the device. With a collection selected, the user chooses between that wider
        /// removal and only leaving the collection.
        /// </summary>
        public void Remove()
        {
            if (SelectedCollection == null)
            {
                if (SelectedDevice == null)
                {
                    RemoveFromLibraryDialog();
                }
                else
                {
                    RemoveFromDeviceDialog();
                }
            }
            else
            {
                if (SelectedDevice == null)
                {
                    RemoveSelectFromLibraryDialog();
                }
                else
                {
                    RemoveSelectFromDeviceDialog();
                }
            }
        }

        private DelegateCommand removeFromCollection;

        /// <summary>
        /// Created on first access. Its Can predicate is only re-evaluated when UpdateButtons calls
        /// InvalidateCanExecute.
        /// </summary>
        public DelegateCommand RemoveFromCollection => removeFromCollection ?? (removeFromCollection = new DelegateCommand(RemoveFromCollectionDialog, CanRemoveFromCollection));

        private bool CanRemoveFromCollection(object obj)
        { return SelectedCollection != null; }

        private async void RemoveFromCollectionDialog(object obj)
        {
            string title = Kindlian.Strings.Strings.RemoveFromCollection;
            // One book is named by title and more are given as a count, both alongside the
            // collection name.
            string mes = SelectedItems.Count == 1 ? string.Format(Kindlian.Strings.Strings.RemoveFromCollectionQuest2, SelectedItems[0].Title, SelectedCollection.Name)
                : string.Format(Kindlian.Strings.Strings.RemoveFromCollectionQuest3, SelectedItems.Count, SelectedCollection.Name);

            var result = await Kindlian.Core.ShowMessage.ShowQuestionMessage(title, mes);
            if (result == MessageDialogResult.Affirmative)
            {
                RemoveFromCollectionAction();
            }
        }

        /// <summary>
        /// Only removes collection links; library records and files stay. It iterates a copy of the
        /// selection.
        /// </summary>
        public void RemoveFromCollectionAction()
        {
            foreach (var b in SelectedItems.ToList())
            {
                KindlianRepository.RemoveBookFromCollection(b.Book, SelectedCollection);
            }
            KindlianRepository.Save();
            Books.View?.Refresh();
        }

        //удалить книги с устройств

        private async void RemoveSelectFromDeviceDialog()
        {
            // Affirmative removes from the device and Negative only leaves the collection; any
            // other result does nothing.
            var result = await Kindlian.Core.ShowMessage.ShowDeleteQuestionMessage(Kindlian.Strings.Strings.SelectAction, string.Empty, Kindlian.Strings.Strings.RemoveFromDevice, Kindlian.Strings.Strings.RemoveFromCollection);
            if (result == MessageDialogResult.Affirmative)
            {
                IsBusy = true;
                ShowTopMessage(Path.GetFileName(string.Format(Kindlian.Strings.Strings.RemovingBooksddd, SelectedItems.Count)));
                // RemoveFromDeviceAction is async void, so the started task ends at its first
                // await, which comes only after the loop and Save. The refresh therefore sees the
                // saved changes, while an error dialog may still appear afterwards.
                await Task.Factory.StartNew(() => RemoveFromDeviceAction());
                Books.View?.Refresh();
                IsBusy = false;
            }
            else if (result == MessageDialogResult.Negative)
            {
                RemoveFromCollectionAction();
            }
        }

        //удалить книги из библиотеки

        private async void RemoveSelectFromLibraryDialog()
        {
            // Affirmative deletes from the library and Negative only leaves the collection; any
            // other result does nothing.
            var result = await Kindlian.Core.ShowMessage.ShowDeleteQuestionMessage(Kindlian.Strings.Strings.SelectAction, string.Empty, Kindlian.Strings.Strings.DeleteFromLibrary, Kindlian.Strings.Strings.RemoveFromCollection);
            if (result == MessageDialogResult.Affirmative)
            {
                IsBusy = true;
                ShowTopMessage(Path.GetFileName(string.Format(Kindlian.Strings.Strings.RemovingBooksddd, SelectedItems.Count)));
                await Task.Factory.StartNew(() => RemoveFromLibraryAction());
                Books.View?.Refresh();
                IsBusy = false;
            }
            else if (result == MessageDialogResult.Negative)
            {
                RemoveFromCollectionAction();
            }
        }

        private async void RemoveFromDeviceDialog()
        {
            string title = Kindlian.Strings.Strings.RemoveFromDeviceQuest;

            // One book is named by title and more are given as a count, both with the device name.
            string mes = SelectedItems.Count == 1 ? string.Format(Kindlian.Strings.Strings.RemoveFromDeviceQuest2, SelectedItems[0].Title, SelectedDevice.Name)
                : string.Format(Kindlian.Strings.Strings.RemoveFromDeviceQuest3, SelectedItems.Count, SelectedDevice.Name);

            var result = await Kindlian.Core.ShowMessage.ShowQuestionMessage(title, mes);
            if (result == MessageDialogResult.Affirmative)
            {
                IsBusy = true;
                ShowTopMessage(Path.GetFileName(string.Format(Kindlian.Strings.Strings.RemovingBooksddd, SelectedItems.Count)));
                await Task.Factory.StartNew(() => RemoveFromDeviceAction());
                Books.View?.Refresh();
                IsBusy = false;
            }
        }

        private async void RemoveFromLibraryDialog()
        {
            string ttl = Kindlian.Strings.Strings.DeleteFromLibraryQuest;

            // One book is named by title; more are given as a count.
            string mes = SelectedItems.Count == 1 ? string.Format(Kindlian.Strings.Strings.DeleteFromLibraryQuest2, SelectedItems[0].Title)
                : string.Format(Kindlian.Strings.Strings.DeleteFromLibraryQuest3, SelectedItems.Count);

            var result = await Kindlian.Core.ShowMessage.ShowQuestionMessage(ttl, mes);
            if (result == MessageDialogResult.Affirmative)
            {
                IsBusy = true;
                ShowTopMessage(Path.GetFileName(string.Format(Kindlian.Strings.Strings.RemovingBooksddd, SelectedItems.Count)));
                await Task.Factory.StartNew(() => RemoveFromLibraryAction());
                Books.View?.Refresh();
                IsBusy = false;
            }
        }

        public void RemoveBook()
        {
            // Unlike Remove, this ignores the selected collection and offers only the library or
            // device removal.
            if (SelectedDevice == null)
                RemoveFromLibraryDialog();
            else
                RemoveFromDeviceDialog();
        }

        /// <summary>
        /// For each book: remove the record, delete its file if present, and recursively delete a
        /// directory beside it named with the html extension. Errors are collected per book, so one
        /// failure does not stop the rest. They are shown together after Save.
        /// </summary>
        public async void RemoveFromLibraryAction()
        {
            var errs = string.Empty;
            foreach (var b in SelectedItems.ToList())
            {
                try
                {
                    KindlianRepository.RemoveBook(b.Book);
                    if (QuickIOFile.Exists(b.Book.FilePath))
                        QuickIOFile.Delete(b.Book.FilePath);

                    // GetExtension returns null only for a null path, so the directory step is
                    // skipped when FilePath is null.
                    var fileExtension = Path.GetExtension(b.Book.FilePath)?.ToLower();
                    if (fileExtension != null)
                    {
                        var htmlDirectory = Path.ChangeExtension(b.Book.FilePath, Strings.html);
                        if (QuickIODirectory.Exists(htmlDirectory))
                            QuickIODirectory.Delete(htmlDirectory, true);
                    }
                }
                catch (Exception ex)
                {
                    errs += ex.Message + Environment.NewLine;
                }
            }
            KindlianRepository.Save();
            if (!string.IsNullOrEmpty(errs))
                await Kindlian.Core.ShowMessage.ShowError(errs);
        }

        private async void RemoveFromDeviceAction()
        {
            var errs = string.Empty;
            foreach (var b in SelectedItems.ToList())
            {
                try
                {
                    // Item1 tells whether the book's file is on the device and Item2 is its path
                    // there. Books not found on the device stay linked to it.
                    var res = KindlianRepository.CheckDeviceBookFileExists(SelectedDevice.Device, b.Book);
                    if (res.Item1)
                    {
                        KindlianRepository.RemoveBookFromDevice(b.Book, SelectedDevice.Device);
                        QuickIOFile.Delete(res.Item2);
                        var fileExtension = Path.GetExtension(res.Item2)?.ToLower();
                        if (fileExtension != null)
                        {
                            var htmlDirectory = Path.ChangeExtension(res.Item2, Strings.html);
                            if (QuickIODirectory.Exists(htmlDirectory))
                                QuickIODirectory.Delete(htmlDirectory, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errs += ex.Message + Environment.NewLine;
                }
            }
            KindlianRepository.Save();
            if (!string.IsNullOrEmpty(errs))
                await Kindlian.Core.ShowMessage.ShowError(errs);
        }

        #endregion Remove

        #region Commands

        private DelegateCommand deleteFromDevice;

        public DelegateCommand DeleteFromDevice => deleteFromDevice ?? (deleteFromDevice = new DelegateCommand(DeleteFromDeviceMethod, CanDeleteFromDevice));

        /// <summary>
        /// Also needs a non-empty selection and a device that is still plugged in.
        /// </summary>
        private bool CanDeleteFromDevice(object obj) => SelectedDevice != null && SelectedItems.Any() && !SelectedDevice.IsUnplugged;

        private void DeleteFromDeviceMethod(object obj)
        { RemoveFromDeviceDialog(); }

        private DelegateCommand removeFromLibrary;

        public DelegateCommand RemoveFromLibrary => removeFromLibrary ?? (removeFromLibrary = new DelegateCommand(RemoveFromLibraryMethod, CanRemoveFromLibrary));

        /// <summary>
        /// Any selection enables library removal, whatever device or collection is selected.
        /// </summary>
        private bool CanRemoveFromLibrary(object obj) => SelectedItems.Any();

        private void RemoveFromLibraryMethod(object obj)
        { RemoveFromLibraryDialog(); }

        /// <summary>
        /// IsDevice and IsCollection are computed, so their change notices are raised here along
        /// with re-querying every command.
        /// </summary>
        private void UpdateButtons()
        {
            NotifyOfPropertyChange(() => IsDevice);
            NotifyOfPropertyChange(() => IsCollection);
            RemoveFromCollection.InvalidateCanExecute();
            DeleteFromDevice.InvalidateCanExecute();
            RemoveFromLibrary.InvalidateCanExecute();
            EditBookCommand.InvalidateCanExecute();
        }

        #endregion Commands

        #region Handlers

        /// <summary>
        /// Raises no notification; it takes effect at the next refresh, which callers trigger
        /// themselves.
        /// </summary>
        private bool showIsDownloaded;

        public bool ShowIsDownloaded
        {
            get => showIsDownloaded;
            set
            {
                showIsDownloaded = value;
            }
        }

        /// <summary>
        /// Read only by Books_Filter and only meaningful when no collection is selected.
        /// </summary>
        private bool showUncategarized;

        public bool ShowUncategarized
        {
            get => showUncategarized;
            set
            {
                showUncategarized = value;
            }
        }

        public void Handle(CollectionMessage message)
        {
            // Both cases reset the downloaded flag and the search, so the new device and
            // collection decide the filter. UncategarizedBook also sets ShowUncategarized.
            switch (message.Messages)
            {
                case Messages.SelectCollection:
                    IoC.Get<LibraryViewModel>().LibraryCollections.View.MoveCurrentTo(-1);
                    ShowIsDownloaded = false;
                    ShowUncategarized = false;
                    SearchText = string.Empty;
                    SelectedDevice = message.Device;
                    SelectedCollection = message.Collection;
                    Books.View.Refresh();
                    // Asks the shell to bring this view forward.
                    IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.ShowBooksView);
                    UpdateButtons();
                    break;

                case Messages.UncategarizedBook:
                    ShowIsDownloaded = false;
                    ShowUncategarized = true;
                    SearchText = string.Empty;
                    SelectedDevice = message.Device;
                    SelectedCollection = message.Collection;
                    Books.View.Refresh();
                    IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.ShowBooksView);
                    UpdateButtons();
                    break;

                default:

                    break;
            }
        }

        private void ResetState()
        {
        }

        public void Handle(Messages message)
        {
            switch (message)
            {
                case Messages.RefreshBooksView:
                    Books.View?.Refresh();
                    break;

                case Messages.AddBooks:
                    AddBooks();
                    break;

                case Messages.ShowAllDownloadedBooks:
                    // Device and collection stay as they are, but this flag makes the filter
                    // ignore them.
                    ShowIsDownloaded = true;
                    ShowUncategarized = false;
                    SearchText = string.Empty;
                    Books.View?.Refresh();
                    break;
            }
        }

        #endregion Handlers

        #region OPDS

        public void Handle(AlfaReader.OPDS.Core.FileMessage message)
        {
            switch (message.Messages)
            {
                case OPDSMessages.DownloadFile:
                    // OPDS downloads are added with isDownloaded true, which
                    // ShowAllDownloadedBooks filters on.
                    AddBooksTaskAsync(new[] { message.FilePath }, true);
                    break;
            }
        }

        #endregion OPDS

        #region SnackBar

        /// <summary>
        /// Created in the constructor with a two-second display time per message.
        /// </summary>
        public SnackbarMessageQueue MessageQueue { get; set; }

        /// <summary>
        /// The empty task only defers Enqueue to a continuation on the caller's synchronization
        /// context. FromCurrentSynchronizationContext throws when the calling thread has no
        /// context.
        /// </summary>
        public void ShowTopMessage(string message)
        {
            Task.Factory.StartNew(() =>
            {
            }).ContinueWith(t =>
            {
                MessageQueue.Enqueue(message);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void ShowSyncTopMessage(string message)
        {
            // Enqueues at once on the calling thread; CheckInLibrary calls it from the add worker.
            MessageQueue.Enqueue(message);
        }

        public void Handle(BookViewModelMessage message)
        {
            switch (message.Messages)
            {
                case Messages.ViewBook:
                    ViewBook(message.BookViewModel.Book);
                    break;

                case Messages.EditBook:
                    EditBook(message.BookViewModel);
                    break;
            }
        }

        public async void EditBook(BookViewModel bookViewModel)
        {
            // Reuses the open info view model when it already shows this book, so the pane updates
            // in place; otherwise a detached one receives the edits.
            var bookInfoVm = (BookInfoViewModel as BookInfoViewModel)?.Book == bookViewModel ? (BookInfoViewModel)BookInfoViewModel : new BookInfoViewModel(bookViewModel);
            var vm = new BookEditShellViewModel(bookViewModel);

            vm.ViewClosingFinished += (o, e) =>
            {
                // Only when DialogResult is true are the edited fields copied across and the
                // repository saved; a cancel changes nothing.
                if (vm.DialogResult && bookInfoVm != null)
                {
                    bookInfoVm.Title = vm.BookEditViewModel.Title;
                    bookInfoVm.Author = vm.BookEditViewModel.Author;
                    bookInfoVm.Description = vm.BookEditViewModel.Description;
                    bookInfoVm.CoverPath = vm.BookEditViewModel.CoverPath;
                    bookInfoVm.Series = vm.BookEditViewModel.Series;
                    bookInfoVm.SeriesNumber = vm.BookEditViewModel.SeriesNumber;
                    bookInfoVm.Rating = vm.BookEditViewModel.Rating;
                    IoC.Get<IKindlianRepository>().Save();
                }
            };
            await vm.Show(new Views.BookEditShellView());
        }

        private void ViewBook(Book book)
        {
            // DRM books are rejected before the path is even checked.
            if (book.IsDRM)
            {
                Kindlian.Core.ShowMessage.ShowError(Kindlian.Strings.Strings.DRMBookMessage, Kindlian.Strings.Strings.DRMBookTitleMessage).AsResult();
                return;
            }

            // The reader comes from IoC and gets its path before the file check and before the
            // window is shown.
            BookReaderViewModel vm = IoC.Get<BookReaderViewModel>();
            vm.FilePath = book.FilePath;

            if (!File.Exists(vm.FilePath))
            {
                Kindlian.Core.ShowMessage.ShowError(Kindlian.Strings.Strings.FileNotExists, Kindlian.Strings.Strings.FileNotFound).AsResult();
                return;
            }

            IoC.Get<IWindowManager>().ShowWindow(vm);
        }

        public void Handle(FilesMessage message)
        {
            switch (message.Messages)
            {
                case Messages.AddBooksCollection:
                    // The target collection travels with the files so each scanned Book is linked
                    // before it is registered.
                    AddBooksTaskAsync(message.FilePaths, false, message.Collection);
                    break;
            }
        }

        private DelegateCommand editBookCommand;

        public DelegateCommand EditBookCommand => editBookCommand ?? (editBookCommand = new DelegateCommand(EditBookExecute, CanEditBook));

        private void EditBookExecute(object o) => EditBook(SelectedBookViewModel);

        /// <summary>
        /// Only SelectedBookViewModel matters here; UpdateButtons re-queries this command.
        /// </summary>
        private bool CanEditBook(object o) => SelectedBookViewModel != null;

        private DelegateCommand viewBookCommand;

        public DelegateCommand ViewBookCommand => viewBookCommand ?? (viewBookCommand = new DelegateCommand(ViewBookExecute, CanViewBook));

        private void ViewBookExecute(object o) => ViewBook(SelectedBookViewModel.Book);

        private bool CanViewBook(object o) => SelectedBookViewModel != null;

        public void DoubleClick()
        {
            if (SelectedBookViewModel == null)
                return;

            // 0 opens the reader and 1 opens the editor; other values do nothing.
            switch (Settings.Default.SelectedDoubleClickIndex)
            {
                case 0:
                    ViewBook(SelectedBookViewModel.Book);
                    break;

                case 1:
                    EditBook(SelectedBookViewModel);
                    break;
            }
        }

        #endregion SnackBar
    }
}
