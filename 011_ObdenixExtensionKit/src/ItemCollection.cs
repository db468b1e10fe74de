/*
 * Base for the kit's collections: a Collection<T> that drops null items without any signal and
 * reports missing entries as null instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.ExtensionKit
{
    public abstract class ItemCollection<T> : Collection<T> where T : class
    {
        /// <summary>
        /// Hides the base indexer: an out-of-range read gives null (index 3 on three items, for
        /// example) and an out-of-range write is ignored. Code holding a Collection&lt;T&gt;
        /// reference still uses the base indexer, which throws.
        /// </summary>
        public T this[int index] 
        {
            get => GetByIndexOrDefault(index);
            set => SetForIndexOrIgnore(index, value);
        }

        protected virtual T GetByStringSelector(string name, Func<T, string> selector)
        {
            if (string.IsNullOrWhiteSpace(name) || selector is null)
            {
                return null;
            }

            // Returns the first item whose selected string equals name, ignoring case; an item
            // whose selector gives null never matches.
            return this.FirstOrDefault(item => selector(item)?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false);
        }

        public T GetByIndexOrDefault(int index)
        {
            if (!IsIndexValid(index))
            {
                return null;
            }

            return base[index];
        }

        public void SetForIndexOrIgnore(int index, T value)
        {
            if (IsIndexValid(index))
            {
                base[index] = value;
            }
        }

        public bool IsIndexValid(int index) => (index >= 0) && (index < Count);

        protected override void InsertItem(int index, T item)
        {
            if (item is not null)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (item is not null)
            {
                base.SetItem(index, item);
            }
        }
    }
}
