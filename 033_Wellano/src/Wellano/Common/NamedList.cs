/*
 * Keeps an ordered list of named items together with a case-insensitive map from each item's name
 * to its current index, so an item can be reached by position or by name. Every change to the list
 * (add, insert, remove, replace or swap) also updates the map and renumbers the entries that
 * shift. Names must be unique ignoring case. Contains, IndexOf and Remove(T) still match items by
 * equality, not by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wellano.Common
{
    internal class NamedList<T> : IList<T> where T : IHasName
    {
        private readonly List<T> elements;
        /// <summary>
        /// Keyed with OrdinalIgnoreCase, so "Age" and "AGE" are the same key.
        /// </summary>
        private readonly Dictionary<string, int> namesToIndices;

        public NamedList(int capacity)
        {
            elements = new List<T>(capacity);
            namesToIndices = new Dictionary<string, int>(capacity, StringComparer.OrdinalIgnoreCase);
        }

        public NamedList() : this(1) { }
        /// <summary>
        /// this() creates the map first. The element list is then replaced by a copy and each name
        /// is added in order, so a duplicate name throws while the map is being filled.
        /// </summary>
        public NamedList(IEnumerable<T> enumerable) : this()
        {
            elements = new List<T>(enumerable);
            for (var i = 0; i < elements.Count; ++i) namesToIndices.Add(elements[i].Name, i);
        }

        public int Count => elements.Count;
        public bool IsReadOnly => false;
        public void Clear()
        {
            elements.Clear();
            namesToIndices.Clear();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            elements.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            return elements.Contains(item);
        }

        public int IndexOf(T item)
        {
            return elements.IndexOf(item);
        }

        public bool TryGetIndex(string name, out int index)
        {
            return namesToIndices.TryGetValue(name, out index);
        }

        public int NameToIndex(string name)
        {
            try
            {
                return namesToIndices[name];
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException("Cannot find element '" + name + "'", e);
            }
        }

        public T this[int index]
        {
            get => elements[index];
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                var name = value.Name;
                var replaced = elements[index].Name;
                // Names are compared ordinally, so a rename that only changes case still re-keys
                // the map to the new spelling, while an identical name leaves the map alone.
                if (!name.Equals(replaced, StringComparison.Ordinal))
                {
                    namesToIndices.Remove(replaced);
                    namesToIndices.Add(name, index);
                }
                elements[index] = value;
            }
        }

        public T this[string name]
        {
            get => this[NameToIndex(name)];
            set => this[NameToIndex(name)] = value;
        }

        public bool TryGetValue(string name, out T value)
        {
            if (TryGetIndex(name, out var index))
            {
                value = this[index];
                return true;
            }

            value = default;
            return false;
        }

        public void Add(T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var name = item.Name;
            // The map is updated before the list, so a duplicate name throws before the list
            // grows. The new index is the old Count.
            namesToIndices.Add(name, elements.Count);
            elements.Add(item);
        }

        public void Insert(int index, T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var name = item.Name;
            namesToIndices.Add(name, index);

            elements.Insert(index, item);
            // Every element after the inserted one moved up by one. For example, inserting at 1
            // into [a, b, c] re-maps b to 2 and c to 3.
            for (int c = elements.Count, i = index + 1; c > i; ++i)
            {
                namesToIndices[elements[i].Name] = i;
            }
        }

        public void RemoveAt(int index)
        {
            var name = elements[index].Name;
            namesToIndices.Remove(name);

            elements.RemoveAt(index);
            {
                var c = elements.Count;
                // Elements from index onward moved down by one. For example, removing index 0 from
                // [a, b, c] maps b to 0 and c to 1.
                for (var i = index; c > i; ++i)
                {
                    namesToIndices[elements[i].Name] = i;
                }
            }
        }

        public void RemoveAt(string name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name, without the
            // message that NameToIndex adds.
            var index = namesToIndices[name];

            RemoveAt(index);
        }

        public bool Remove(T item)
        {
            var index = IndexOf(item);

            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        public void SwitchPlaces(int i, int j)
        {
            var iiElement = elements[i];
            var jjElement = elements[j];
            elements[i] = jjElement;
            elements[j] = iiElement;

            // Only the two swapped names change. When i equals j, both writes map the same name to
            // the same index.
            namesToIndices[iiElement.Name] = j;
            namesToIndices[jjElement.Name] = i;
        }
    }
}
