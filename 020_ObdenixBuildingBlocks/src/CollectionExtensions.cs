/*
 * Lookup and bounds helpers for Collection<T>: finding the first item whose selected string
 * matches a name, and checking an index against the count.
 */
using System;
using System.Collections.ObjectModel;

namespace Obdenix.BuildingBlocks
{
    public static class CollectionExtensions
    {
        #region Methods

        public static T GetBySelector<T>(this Collection<T> value, string name, Func<T, string> selector, bool ignoreCase = true)
        {
            // A null collection, a null or empty name, or a null selector skips the search and
            // gives default(T) instead of throwing.
            if (value != null && name.IsNotNullOrEmpty() && selector != null)
            {
                foreach (var item in value)
                {
                    // A selector that returns null counts as no match. The comparison is ordinal,
                    // case-insensitive unless ignoreCase is false.
                    if (selector.Invoke(item)?.Equals(name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ?? false)
                    {
                        return item;
                    }
                }
            }
            return default(T);
        }

        public static bool IsIndexValid<T>(this Collection<T> value, int index)
        {
            // Valid range is 0 to Count - 1; a null collection is never valid.
            return value != null && index >= 0 && index < value.Count;
        }
        #endregion
    }
}
