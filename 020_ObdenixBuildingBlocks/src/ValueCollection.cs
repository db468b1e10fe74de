using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents a collection of typed values.
    /// </summary>
    /// <typeparam name="T">The type of the values to store.</typeparam>
    public class ValueCollection<T> : Collection<T>
    {
        /// <summary>
        /// Adds the elements of the passed in <see cref="IEnumerable{T}"/> to the end of the <see cref="ValueCollection{T}"/>.
        /// </summary>
        /// <param name="collection">The collection to add to this <see cref="ValueCollection{T}"/>.</param>
        public void AddRange(IEnumerable<T> collection)
        {
            // A null sequence is ignored. Items go in one at a time through Add, so a null item
            // throws partway and the items before it stay in the collection.
            if (collection != null)
            {
                foreach (T item in collection)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Inserts an element into the <see cref="ValueCollection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        protected override void InsertItem(int index, T item)
        {
            // Collection<T> sends Add and Insert through this method, so every insertion path
            // rejects null.
            item.ThrowIfNull(nameof(item));
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The index to replace.</param>
        /// <param name="item">The new value of the element at the specified index.</param>
        protected override void SetItem(int index, T item)
        {
            // Assigning through the indexer comes here, so a null cannot replace an existing
            // element either.
            item.ThrowIfNull(nameof(item));
            base.SetItem(index, item);
        }
    }
}
