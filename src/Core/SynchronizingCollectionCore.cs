/*
 * Keeps an observable list of wrappers in step with a source sequence, building each wrapper
 * through a factory. The constructor fills the list once through Reset. When the source can report
 * changes, each change is forwarded to OnOriginalChanged on the UI thread. A private list of
 * source items is kept at the same positions as the wrappers, so an item's index there is also its
 * wrapper's index, and every insert or removal updates both lists together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;

namespace Kindlian.Core
{
    /// <summary>
    /// A collection of wrappers (TDestination) made by a factory from the items of an original
    /// collection. When the original raises CollectionChanged, the wrappers follow it on the UI
    /// thread: one wrapper per original item, in the original's order.
    /// </summary>
    public class SynchronizingCollectionCore<TDestination, TOriginal> : ObservableCollection<TDestination>
    {
        private readonly IEnumerable<TOriginal> originalCollection;
        private readonly Func<TOriginal, TDestination> factory;
        /// <summary>
        /// Source items in wrapper order. Remove finds items here by equality, because the event's
        /// OldStartingIndex is not used.
        /// </summary>
        private readonly List<TOriginal> originals = new List<TOriginal>();

        public SynchronizingCollectionCore(IEnumerable<TOriginal> originalCollection, Func<TOriginal, TDestination> factory)
        {
            this.originalCollection = originalCollection ?? throw new ArgumentNullException(nameof(originalCollection));
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));

            // The first fill runs on the constructing thread before the subscription; later
            // changes arrive through Execute.OnUIThread.
            Reset();
            if (originalCollection is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged += (s, e) => Execute.OnUIThread(() => OnOriginalChanged(e));
            }
        }

        private void OnOriginalChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Insert(e.NewItems, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    Remove(e.OldItems);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    Remove(e.OldItems);
                    Insert(e.NewItems, e.NewStartingIndex);
                    break;

                default:
                    // Move, Reset and any other action rebuild everything from the source.
                    Reset();
                    break;
            }
        }

        private void Insert(IList items, int index)
        {
            // A missing index (-1) or one past the end means append. For example, with 3 originals
            // and an Add of two items at -1, the items land at positions 3 and 4.
            if (index < 0 || index > originals.Count)
            {
                index = originals.Count;
            }
            foreach (TOriginal item in items)
            {
                originals.Insert(index, item);
                InsertItem(index++, factory(item));
            }
        }

        private void Remove(IList items)
        {
            foreach (TOriginal item in items)
            {
                // IndexOf finds the first equal item. If the source holds duplicates, the first
                // matching wrapper is removed, whichever position changed. Items that are not
                // found are ignored.
                var index = originals.IndexOf(item);
                if (index >= 0)
                {
                    originals.RemoveAt(index);
                    RemoveItem(index);
                }
            }
        }

        private void Reset()
        {
            originals.Clear();
            ClearItems();
            // Each rebuild calls the factory again for every item, so earlier wrappers are
            // replaced rather than reused.
            foreach (var item in originalCollection.ToList())
            {
                originals.Add(item);
                Add(factory(item));
            }
        }
    }
}
