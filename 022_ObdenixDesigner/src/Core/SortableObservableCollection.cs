using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Obdenix.Designer.Core;

/// <summary>
/// ObservableCollection that sorts by moving items, so bound views see Move notifications instead
/// of a reset.
/// </summary>
internal class SortableObservableCollection<T> : ObservableCollection<T>
{
    #region Methods

    /// <summary>
    /// Sorts this collection in-place if it is one of Ascending or Descending direction.
    /// Does nothing if the direction is None.
    /// </summary>
    /// <typeparam name="TKey">Key type to sort this collection by.</typeparam>
    /// <param name="keySelector">Function that selects the key value to sort.</param>
    /// <param name="direction">Direction of sorting.</param>
    public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
    {
        // ListSortDirection has no None member; any other value leaves the order unchanged.
        switch (direction)
        {
            case ListSortDirection.Ascending:
                ApplySort(this.Items.OrderBy(keySelector));
                break;
            case ListSortDirection.Descending:
                ApplySort(this.Items.OrderByDescending(keySelector));
                break;
        }
    }

    /// <summary>
    /// Sorts this collection in-place by the specified comparer.
    /// </summary>
    /// <typeparam name="TKey">Key type to sort this collection by.</typeparam>
    /// <param name="keySelector">Function that selects the key value to sort.</param>
    /// <param name="comparer">Comparer that specifies the sort order.</param>
    public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
    {
        // OrderBy is stable, so items with equal keys keep their relative order.
        ApplySort(this.Items.OrderBy(keySelector, comparer));
    }

    /// <summary>
    /// Sorts this collection in-place by the order of items in the specified ordered sequence.
    /// </summary>
    /// <param name="sortedItems">Ordered sequence that specifies the sort order.</param>
    protected void ApplySort(IEnumerable<T> sortedItems)
    {
        // Materialized once so the target order stays fixed while items are moved.
        var sortedItemsList = sortedItems.ToList();

        for (int i = 0; i < sortedItemsList.Count; i++)
        {
            // Placing items in target order from the front keeps each earlier slot final. The
            // search starts at the current slot, so duplicates are taken from the unplaced items.
            var item = sortedItemsList[i];
            int oldIndex = i;
            while (!EqualityComparer<T>.Default.Equals(this[oldIndex], item)) oldIndex++;
            Move(oldIndex, i);
        }
    }
    #endregion
}
