/*
 * Observable list of non-null reference items that can suspend change notifications and report a
 * batch of edits as one reset. Every insert, replace, move, remove and clear goes through the
 * overrides below. These call the PrepareItem and DisposeItem hooks around the change, then raise
 * Count, Item[] and CollectionChanged events plus HandleChange, but only while the suspension
 * counter is zero. DisableNotifications and EnableNotifications must be called in pairs; the call
 * that closes the last open pair raises a single Reset in place of every event that was skipped.
 */
using Obdenix.Common.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

namespace Obdenix.Runtime
{
    public abstract class DataCollection<T> : ObservableCollection<T> where T : class
    {
        #region Members

        /// <summary>
        /// Nesting depth of notification suspensions; events fire only at zero. Example: two
        /// DisableNotifications calls make it 2, the first EnableNotifications brings it to 1 and
        /// raises nothing, and the second brings it to 0 and raises the batch.
        /// </summary>
        private uint _disableNotificationsCalls;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base indexer, so an out-of-range index yields null on read and is silently
        /// ignored on write instead of throwing.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                return this.ValidateIndex(index) ? base[index] : null;
            }
            set
            {
                if (this.ValidateIndex(index)) base[index] = value;
            }
        }

        public bool NotificationsEnabled
        {
            get { return _disableNotificationsCalls == 0; }
        }

        #endregion

        #region Methods

        public bool ValidateIndex(int index)
        {
            return index >= 0 && index < Count;
        }

        public T TryGetOrDefault(int index)
        {
            return this.ValidateIndex(index) ? this[index] : null;
        }

        /// <summary>
        /// Increments the counter at once and wraps the matching EnableNotifications in the
        /// returned DisposableAction, so a using block can pair the two calls.
        /// </summary>
        public IDisposable BeginDisableNotifications()
        {
            this.DisableNotifications();
            return new DisposableAction(this.EnableNotifications);
        }

        /// <summary>
        /// Same pairing as above, but the flag decides whether the closing EnableNotifications
        /// raises the batch events.
        /// </summary>
        public IDisposable BeginDisableNotifications(bool raiseCollectionChangedEventAfterUpdates)
        {
            this.DisableNotifications();
            return new DisposableAction(() => { this.EnableNotifications(raiseCollectionChangedEventAfterUpdates); });
        }

        public void DisableNotifications()
        {
            _disableNotificationsCalls++;
        }

        public void EnableNotifications()
        {
            this.EnableNotifications(true);
        }

        /// <summary>
        /// Extra calls at zero are ignored, so the unsigned counter never wraps below zero. Only
        /// the call that brings it back to zero with the flag true raises Count, Item[], a Reset
        /// and HandleChange; with the flag false, listeners see nothing of the suspended edits.
        /// </summary>
        public void EnableNotifications(bool raiseCollectionChangedEvent)
        {
            if (_disableNotificationsCalls > 0)
            {
                _disableNotificationsCalls--;

                if (_disableNotificationsCalls == 0 && raiseCollectionChangedEvent)
                {
                    this.OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                    this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                    this.OnCollectionChanged(EventArgsCache.ResetCollectionChanged);
                    this.HandleChange();
                }
            }
        }

        protected virtual void PrepareItem(T item) { }

        protected virtual void DisposeItem(T item) { }

        protected virtual void HandleChange() { }

        #region Collection overrides

        /// <summary>
        /// A null item is dropped without error, so Add(null) leaves the list unchanged.
        /// CheckReentrancy runs before any change, and PrepareItem sees the item before it is
        /// stored.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                return;

            CheckReentrancy();
            PrepareItem(item);
            this.Items.Insert(index, item);

            if (_disableNotificationsCalls == 0)
            {
                this.OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
                this.HandleChange();
            }
        }

        /// <summary>
        /// The old item goes to DisposeItem before the new one is prepared. Count is unchanged, so
        /// only Item[] and a Replace event carrying both items are raised.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            if (item == null)
                return;

            CheckReentrancy();
            T originalItem = this[index];
            this.DisposeItem(originalItem);
            PrepareItem(item);
            this.Items[index] = item;

            if (_disableNotificationsCalls == 0)
            {
                this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, originalItem, item, index));
                this.HandleChange();
            }
        }

        /// <summary>
        /// Moving keeps Count, so Count is not announced; the Move event receives the item, its new
        /// index and its old index, in that order.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            CheckReentrancy();
            T removedItem = this[oldIndex];
            this.Items.RemoveAt(oldIndex);
            this.Items.Insert(newIndex, removedItem);

            if (_disableNotificationsCalls == 0)
            {
                this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, removedItem, newIndex, oldIndex));
                this.HandleChange();
            }
        }

        /// <summary>
        /// DisposeItem runs while the item is still in the list, before it is removed.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            CheckReentrancy();
            T removedItem = this[index];
            this.DisposeItem(removedItem);
            this.Items.RemoveAt(index);

            if (_disableNotificationsCalls == 0)
            {
                this.OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
                this.HandleChange();
            }
        }

        /// <summary>
        /// Each item goes through DisposeItem before the list is emptied; a Reset is raised because
        /// the event does not list the removed items.
        /// </summary>
        protected override void ClearItems()
        {
            CheckReentrancy();

            foreach (T item in Items)
            {
                this.DisposeItem(item);
            }

            this.Items.Clear();

            if (_disableNotificationsCalls == 0)
            {
                this.OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                this.OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                this.OnCollectionChanged(EventArgsCache.ResetCollectionChanged);
                this.HandleChange();
            }
        }
        #endregion

        /// <summary>
        /// Returns the first item whose selected string equals name, ignoring case under the
        /// invariant culture. Items whose selector returns null never match, and a blank name or a
        /// null selector gives null.
        /// </summary>
        protected virtual T GetByStringSelector(string name, Func<T, string> selector)
        {
            if (string.IsNullOrWhiteSpace(name) || selector == null)
                return null;

            return this.FirstOrDefault(item => selector(item)?.Equals(name, StringComparison.InvariantCultureIgnoreCase) == true);
        }

        #endregion

        /// <summary>
        /// Shared event-argument instances reused by every notification, so routine changes
        /// allocate only the Add, Replace, Move or Remove arguments. "Item[]" is the property name
        /// listeners watch for indexer changes.
        /// </summary>
        private static class EventArgsCache
        {
            internal static readonly PropertyChangedEventArgs CountPropertyChanged = new PropertyChangedEventArgs("Count");
            internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new PropertyChangedEventArgs("Item[]");
            internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
        }
    }
}
