/*
 * Adds name-based lookup and uniqueness checks to ValueCollection for items that carry a Name. The
 * string indexer finds an item by name. Each add or insert method first checks that indexer and,
 * when the name is taken, either throws ArgumentException or returns false. A collection filled
 * only through these methods therefore keeps its names unique.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    public class NamedCollection<T> : ValueCollection<T> where T : INamedItem
    {
        public T this[string name]
        {
            get
            {
                return this.GetBySelector(name, i => i.Name);
            }
        }

        public void AddOrThrowIfNameExists(T item)
        {
            item.ThrowIfNull(nameof(item));

            // A non-null result from the name lookup counts as taken, and the item is then not
            // added.
            if (this[item.Name] != null)
            {
                throw new ArgumentException("Name already exists in collection.", nameof(item));
            }

            base.Add(item);
        }

        public bool AddOrIgnoreIfNameExists(T item)
        {
            item.ThrowIfNull(nameof(item));

            if (this[item.Name] != null)
            {
                return false;
            }

            base.Add(item);
            return true;
        }

        public void InsertAtOrThrowIfNameExists(int index, T item)
        {
            item.ThrowIfNull(nameof(item));

            if (this[item.Name] != null)
            {
                throw new ArgumentException("Name already exists in collection.", nameof(item));
            }

            this.Insert(index, item);
        }

        public bool InsertAtOrIgnoreIfNameExists(int index, T item)
        {
            item.ThrowIfNull(nameof(item));

            if (this[item.Name] != null)
            {
                return false;
            }

            this.Insert(index, item);
            return true;
        }

        /// <summary>
        /// Removes the item found by name only when it exists and has a non-null Name; otherwise it
        /// does nothing.
        /// </summary>
        public void Remove(string name)
        {
            var item = this[name];

            if (item?.Name != null)
            {
                base.Remove(item);
            }
        }
    }
}
