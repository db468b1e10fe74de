/*
 * Adds name-based lookup, insertion and replacement to the data collection for data elements, plus
 * a hash over object rows. Lookups and duplicate checks compare names without regard to case,
 * except AddOrUpdate, which matches case-sensitively. Every change goes through the base
 * overrides, so the item hooks and notification suspension apply.
 */
using Obdenix.Common;
using System;
using System.Linq;

namespace Obdenix.Runtime
{
    public abstract class DataElementBaseCollection<T> : DataCollection<T> where T : DataElement
    {
        #region Properties

        /// <summary>
        /// Typed view of the base indexer: out-of-range reads give null and out-of-range writes are
        /// ignored.
        /// </summary>
        public new T this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Case-insensitive lookup by element name; a blank name returns null.
        /// </summary>
        public T this[string name]
        {
            get { return this.GetByStringSelector(name, e => e.Name); }
        }

        #endregion

        #region Methods

        public bool AddOrIgnore(T item)
        {
            return this.AddOrIgnore(item, false);
        }

        /// <summary>
        /// An item is added when its name is non-blank and no existing name matches it ignoring
        /// case. With ignoreEmptyName true both checks are skipped and the item is always added.
        /// </summary>
        public bool AddOrIgnore(T item, bool ignoreEmptyName)
        {
            item.ThrowIfNull("item");

            // CanBeAdded
            if (ignoreEmptyName || (!item.Name.IsNullOrWhiteSpace() && !this.Any(e => string.Equals(e.Name, item.Name, StringComparison.OrdinalIgnoreCase))))
            {
                this.Add(item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matching here is case-sensitive, so "Temp" and "temp" are different elements. Returns
        /// true only when the item is added; a blank name does nothing and returns false.
        /// </summary>
        public bool AddOrUpdate(T item, DataElementPropertyChangedEventArgs args = null)
        {
            item.ThrowIfNull("item");

            if (!item.Name.IsNullOrWhiteSpace())
            {
                var existing = this.FirstOrDefault(e => string.Equals(e.Name, item.Name, StringComparison.InvariantCulture));

                if (existing == null)
                {
                    this.Add(item);
                    return true;
                }
                else
                {
                    if (item.GetType() != existing.GetType())
                        throw new InvalidOperationException("Couldn't update data element, because types are different.");

                    // The value is copied onto the existing element directly, bypassing SetValue,
                    // so constraints are not checked and LastChange is not updated; the existing
                    // element stays in the list.
                    existing.Value = item.Value;
                    if (args == null)
                        existing.RaisePropertyChanged(existing.Name);
                    else
                        existing.RaisePropertyChanged(args);
                }
            }
            return false;
        }

        public bool ReplaceOrIgnore(T oldItem, T newItem)
        {
            oldItem.ThrowIfNull("oldItem");
            newItem.ThrowIfNull("newItem");

            if (!oldItem.Name.IsNullOrWhiteSpace())
            {
                // A match is replaced through the indexer, so the old element is disposed, the new
                // one prepared, and a Replace event raised.
                var index = this.IndexOf(e => string.Equals(e.Name, oldItem.Name, StringComparison.OrdinalIgnoreCase));

                if (index > -1)
                {
                    this[index] = newItem;
                }
            }

            return false;
        }

        /// <summary>
        /// A djb2-style rolling hash (hash*33 + c), where '|' ends each property and '*' ends each
        /// element. Example: one element with a single property "A" (65) gives ((65*33)+124)*33+42
        /// = 75009. Overflow wraps silently.
        /// </summary>
        public int CalculateItemsHash()
        {
            int hash = 0;
            try
            {
                foreach (DataElement element in this)
                {
                    // Elements that are not ObjectElements add only the '*' terminator.
                    if (element is ObjectElement objElem)
                    {
                        foreach (DataElement item in objElem.Properties)
                        {
                            // A null value counts as an empty string, so null and "" hash the
                            // same.
                            string val = item.Value?.ToString() ?? "";
                            for (int i = 0; i < val.Length; ++i)
                            {
                                hash = ((hash << 5) + hash) + val[i];
                            }

                            hash = ((hash << 5) + hash) + '|';
                        }
                    }

                    hash = ((hash << 5) + hash) + '*';
                }
            }
            catch
            {
                // ignore
            }

            // If enumeration throws, the hash computed so far is returned.
            return hash;
        }

        #endregion
    }
}
