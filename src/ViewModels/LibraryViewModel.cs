/*
 * Backs a library sidebar: it wraps the repository's collections in a SynchronizingCollectionCore
 * that builds one CollectionViewModel per collection, and shows them through a sorted, filtered
 * CollectionViewSource. Choosing a collection or the all, downloaded or uncategorized entry
 * publishes a message on the event aggregator. Book counts are recomputed from the repository on
 * each read and re-announced when an UpdateStatistic message arrives. Drag and drop is handled
 * here too: DragOver picks the effect, and Drop runs DropAsync on a worker task while IsBusy is
 * set, which clones collections, files books into a collection or forwards dropped files as a
 * message.
 */
using SoltaRia.Common;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Kindlian.ViewModels
{
    public class LibraryViewModel: Screen, ILibraryViewModel, IDropTarget, IHandle<Messages>
    {
        private CollectionViewModel selectedCollectionViewModel;
        private IKindlianRepository KindlianRepository { get; set; }
        public CollectionViewSource LibraryCollections { get; set; }
        public SynchronizingCollectionCore<CollectionViewModel, Domain.Collection> CollectionsViewModels { get; private set; }

        public LibraryViewModel()
        {
            // Subscribe at EventAggregator
            IoC.Get<IEventAggregator>()?.Subscribe(this);

            KindlianRepository = IoC.Get<IKindlianRepository>();

            LibraryCollections = new CollectionViewSource();
            // Asks the view to re-sort items when the sorted property changes, so a renamed
            // collection moves to its new place without a manual refresh.
            LibraryCollections.IsLiveSortingRequested = true;

            CollectionsViewModels = new SynchronizingCollectionCore<CollectionViewModel, Domain.Collection>(
                KindlianRepository.Collections, 
                c => new CollectionViewModel(c));
            LibraryCollections.Source = CollectionsViewModels;
            // The sort path is built with nameof, so it becomes "Collection.Name" and follows
            // renames of either property.
            LibraryCollections.SortDescriptions.Add(new SortDescription($"{nameof(CollectionViewModel.Collection)}.{nameof(Domain.Collection.Name)}", ListSortDirection.Ascending));
            // View exists only once Source is set, so the filter and selection hooks must come
            // after the Source assignment.
            LibraryCollections.View.Filter += Filter;
            LibraryCollections.View.CurrentChanged += View_CurrentChanged;
        }

        private void View_CurrentChanged(object sender, EventArgs e)
        {
            // CurrentItem is null after MoveCurrentToPosition(-1), so clearing the selection
            // publishes nothing here; the show methods publish their own message instead.
            var collection = LibraryCollections.View.CurrentItem as CollectionViewModel;
            if (collection != null)
            {
                UpdateButtonsState();
                IoC.Get<IEventAggregator>().PublishOnUIThread(new CollectionMessage(Messages.SelectCollection, collection.Collection));
            }

        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set {
                searchText = value;
                NotifyOfPropertyChange(() => SearchText);
                // Refresh runs Filter again over every collection, so each keystroke re-filters
                // the list.
                LibraryCollections.View.Refresh();
            }
        }

        /// <summary>
        /// Each count enumerates the repository's books on every read; bindings read them again
        /// only when UpdateStatistic raises change notifications.
        /// </summary>
        public int AllBooksCount => KindlianRepository.Books.Count();
        public int DownloadedBooksCount => KindlianRepository.Books.Count(b => b.IsDownloaded);
        public int UncatagarizedBooksCount => KindlianRepository.Books.Count(b => b.Collections.Any() == false);

        public void UpdateStatistic()
        {
            NotifyOfPropertyChange(() => AllBooksCount);
            NotifyOfPropertyChange(() => UncatagarizedBooksCount);
            NotifyOfPropertyChange(() => DownloadedBooksCount);
        }

        private void UpdateButtonsState()
        {
            NotifyOfPropertyChange(() => CanEditCollection);
            NotifyOfPropertyChange(() => CanRemoveCollection);
        }

        public CollectionViewModel SelectedCollectionViewModel
        {
            get { return selectedCollectionViewModel; }
            set
            {
                selectedCollectionViewModel = value;
                NotifyOfPropertyChange(() => SelectedCollectionViewModel);
            }
        }

        /// <summary>
        /// Shows only collections with no Device, and among those only names containing SearchText,
        /// ignoring case. For example, SearchText "sci" keeps "Sci-Fi", because "sci-fi" contains
        /// "sci". A null or non-CollectionViewModel item passes when the search is empty and fails
        /// when it is not.
        /// </summary>
        public bool Filter(object obj)
        {
            var collection = obj as CollectionViewModel;
            if (collection?.Device == null)
            {
                if (string.IsNullOrEmpty(SearchText) == false)
                {
                    if (collection?.Name.ToLower().Contains(SearchText.ToLower()) ?? false)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        public void ShowAllBooks()
        {
            // Position -1 clears the current item, which turns CanEditCollection and
            // CanRemoveCollection false, so the button state is refreshed right after.
            LibraryCollections.View.MoveCurrentToPosition(-1);
            UpdateButtonsState();
            IoC.Get<IEventAggregator>().PublishOnUIThread(new CollectionMessage(Messages.SelectCollection, null));
        }
        public void UncategarizedBooks()
        {
            LibraryCollections.View.MoveCurrentToPosition(-1);
            UpdateButtonsState();
            IoC.Get<IEventAggregator>().PublishOnUIThread(new CollectionMessage(Messages.UncategarizedBook, null));
        }

        public void ShowAllDownloadedBooks()
        {
            LibraryCollections.View.MoveCurrentToPosition(-1);
            UpdateButtonsState();
            IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.ShowAllDownloadedBooks);

        }

        public async void AddCollection() => await CollectionViewModel.AddNewCollection();
        public async void EditCollection() => await SelectedCollectionViewModel.EditCollectionTask();
        public async void RemoveCollection() => await SelectedCollectionViewModel.RemoveCollectionTask();
        /// <summary>
        /// Caliburn.Micro pairs a Can-prefixed property with the action of the same name, so these
        /// enable Edit and Remove only while a collection is current.
        /// </summary>
        public bool CanEditCollection => LibraryCollections.View.CurrentItem != null;
        public bool CanRemoveCollection => LibraryCollections.View.CurrentItem != null;

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Dropping an item onto itself is refused.
            if(dropInfo.Data == dropInfo.TargetItem)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                // Move is chosen only when the key state is exactly Shift plus the left button;
                // any other combination, such as Ctrl+Shift, gives Copy.
                dropInfo.Effects = dropInfo.KeyStates == (DragDropKeyStates.ShiftKey | DragDropKeyStates.LeftMouseButton)
                    ? DragDropEffects.Move
                    : DragDropEffects.Copy;
            }
        }

        public async void Drop(IDropInfo dropInfo)
        {
            IsBusy = true;
            // DropAsync runs on a worker task; IsBusy is cleared after the await, back on the
            // calling context, and the messages it sends are published with PublishOnUIThread.
            await Task.Factory.StartNew(() => DropAsync(dropInfo));
            IsBusy = false;
        }

        public void DropAsync(IDropInfo dropInfo)
        {
            CollectionViewModel targetCollectionViewModel = dropInfo.TargetItem as CollectionViewModel;
            // Unlike DragOver, this compares against ShiftKey alone, with no mouse button.
            bool moveItems = dropInfo.KeyStates == DragDropKeyStates.ShiftKey;

            switch (dropInfo.Data)
            {
               
                // A dropped collection is cloned and saved whatever the target is.
                case CollectionViewModel collectionViewModel:                    
                    KindlianRepository.CloneCollection(collectionViewModel.Collection);
                    KindlianRepository.Save();
                    break;
                case BookViewModel bookViewModel:
                    if (targetCollectionViewModel != null)
                    {                       
                        KindlianRepository.AddBookToCollection(targetCollectionViewModel.Collection, bookViewModel.Book, moveItems);
                        KindlianRepository.Save();
                    }
                    break;

                // A multi-selection arrives as a list, and each item is cast to BookViewModel.
                case IList<object> bookViewModels:
                    if (targetCollectionViewModel != null)
                    {
                        KindlianRepository.AddBooksToCollection(targetCollectionViewModel.Collection, bookViewModels.Cast<BookViewModel>().Select(b=>b.Book), moveItems);
                        KindlianRepository.Save();
                    }
                    break;
                case BookInfoViewModel bookInfoViewModel:
                    if (targetCollectionViewModel != null)
                    {                        
                        KindlianRepository.AddBookToCollection(targetCollectionViewModel.Collection, bookInfoViewModel.Book.Book, moveItems);
                        KindlianRepository.Save();
                    }
                    break;
                default:
                    // An empty file list returns early and skips the refresh message. A null list
                    // falls through, sends no FilesMessage, and still reaches the refresh.
                    var files = dropInfo.Data.GetFilesFromDropData();
                    if(files?.Any() == false)
                    {
                        return;
                    }
                    //Adding new Book
                    if (files != null)
                        IoC.Get<IEventAggregator>().PublishOnUIThread(new FilesMessage(Messages.AddBooksCollection, files, targetCollectionViewModel?.Collection));
                    break;

            }

            // Sent after every case that ends with break, so the books view reloads after clones,
            // moves and copies.
            IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.RefreshBooksView);
        }

        public void AddBook()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread( Messages.AddBooks);
        }

        public void OPDSCatalogs()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.ShowOPDSCatalogs);
        }

        /// <summary>
        /// Only UpdateStatistic is acted on; other messages are ignored.
        /// </summary>
        public void Handle(Messages message)
        {
            if (message == Messages.UpdateStatistic)
            {
                UpdateStatistic();
            }
        }
    }
}
