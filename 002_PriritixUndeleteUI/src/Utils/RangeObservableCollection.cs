/*
 * An ObservableCollection that can add many items under a single Reset notification and can insert
 * an item at its sorted position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Priritix.Undelete.UI.Utils
{
    public class RangeObservableCollection<T> : ObservableCollection<T> where T: IComparable
    {
        private bool _suppressNotification;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            // While this flag is set, the per-item notifications raised by Add are dropped, so
            // bound views refresh once rather than once per item.
            _suppressNotification = true;

            bool hasAtLeastOne = false;
            foreach (T item in list)
            {
                hasAtLeastOne = true;
                Add(item);
            }
            _suppressNotification = false;

            // An empty input raises no notification at all.
            if (hasAtLeastOne)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int InsertSorted(T newItem)
        {
            int i = 0;
            for( ; i < Count; ++i )
            {
                // The item goes before the first larger element, so it lands after any equal ones.
                // Inserting 3 into [1,3,5] stops at index 2 and gives [1,3,3,5].
                if (this[i].CompareTo(newItem) > 0)
                    break;
            }

            Insert(i, newItem);
            return i;
        }
    }
}
