using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Obdenix.HUB.Data.Common.Helpers
{
    /// <summary>
    /// In-memory record of the declared column widths per physical SQL table — keyed by
    /// table name, with case-insensitive table and column names. A width of -1 stands
    /// for an unbounded (MAX) column.
    /// </summary>
    public static class ListColumnCapacityCache
    {
        /// <summary>
        /// Both the table level and the column level use case-insensitive keys, so "Orders" and
        /// "orders" share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, int>> _cache =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, int>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the cached capacities for a physical table, or null if that table hasn't been
        /// cached yet.
        /// </summary>
        public static ConcurrentDictionary<string, int> Get(string physicalTable)
        {
            // Null means the table is not cached. An empty set means it is cached with no columns.
            return _cache.TryGetValue(physicalTable, out var cols) ? cols : null;
        }

        /// <summary>
        /// Replaces the entire cached column‑set of a physical table with the supplied one.
        /// </summary>
        public static void Set(string physicalTable, IDictionary<string, int> lengths)
        {
            // The supplied lengths are copied, so later changes to the caller's dictionary are not
            // seen. Keys that differ only by case make this throw.
            _cache[physicalTable] =
                new ConcurrentDictionary<string, int>(lengths, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Records the new capacity of a single column after a grow:
        /// new_length = max(current, requested), where -1 (MAX) wins over any width.
        /// Adds the table to the cache if it isn't cached yet.
        /// </summary>
        public static void Note(string physicalTable, string column, int newLength)
        {
            var cols = _cache.GetOrAdd(physicalTable,
                _ => new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase));
            // For example, current 50 and requested 100 gives 100, and current 100 and requested
            // 50 stays 100. Either value being -1 gives -1, so Note never shrinks a width.
            cols.AddOrUpdate(column, newLength,
                (_, cur) => cur == -1 || newLength == -1
                    ? -1
                    : Math.Max(cur, newLength));
        }

        /// <summary>
        /// Drops the entire cached capacity set for a physical table.
        /// </summary>
        public static void Invalidate(string physicalTable)
        {
            // After this, Get returns null until Set or Note fills the table again.
            _cache.TryRemove(physicalTable, out _);
        }
    }
}
