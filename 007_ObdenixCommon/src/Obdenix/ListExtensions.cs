using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix
{
    /// <summary>
    /// Extension method class for lists
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Adds list with items from another list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <param name="listToAdd">The list to add.</param>
        /// <param name="ignoreDuplicates">if set to <c>true</c> [ignore duplicates].</param>
        /// <returns></returns>
        public static IList<T> AddRange<T>(this IList<T> list, IList<T> listToAdd, bool ignoreDuplicates = false)
        {
            // With a null target, listToAdd itself is returned, not a copy. Later adds then go
            // into the caller's list.
            if (list == null)
                return listToAdd ?? list;

            if (listToAdd != null && listToAdd.Count > 0)
            {
                foreach (var item in listToAdd)
                {
                    // The duplicate check uses list.Contains per item, so the cost is O(n*m).
                    // Duplicates within listToAdd itself are filtered only as they are added.
                    if (!ignoreDuplicates || !list.Contains(item))
                    {
                        list.Add(item);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Sorts the specified list as asked by the key selector
        /// LINQ will not slow you down here, because it is doing the same type of sort internally
        /// </summary>
        public static IList<T> Sort<T>(this IList<T> list, Func<T, string> keySelector)
        {
            // Null or single-item lists, or a null selector, return the same instance. Otherwise a
            // new list is returned and the input is not reordered.
            if (list == null || list.Count < 2 || keySelector == null)
                return list;

            // Bring list into an order
            SortedList<string, List<T>> sortedMethods = new SortedList<string, List<T>>();

            foreach (T item in list)
            {
                // Items with the same key are grouped in their input order. A null key throws
                // ArgumentNullException, so keys must be non-null.
                string key = keySelector(item);
                if (!sortedMethods.TryGetValue(key, out List<T> items))
                    sortedMethods.Add(key, items = new List<T>());
                items.Add(item);
            }

            var sortedItems = new List<T>();

            // Enumeration follows the default string comparer of SortedList, which is
            // culture-sensitive.
            foreach (var item in sortedMethods)
                sortedItems.AddRange(item.Value);

            return sortedItems;
        }

        /// <summary>
        /// Checks if duplicates are in the item, extracted from the item with the given selector
        /// </summary>
        /// <typeparam name="TItemType"></typeparam>
        /// <typeparam name="TValueType"></typeparam>
        /// <param name="list">List of items</param>
        /// <param name="valueSelector">Selector of which value to look for duplicates</param>
        /// <returns>True if duplicates found, false if no duplicates found</returns>
        public static bool DuplicatesFound<TItemType, TValueType>(this IList<TItemType> list, Func<TItemType, TValueType> valueSelector)
        {
            // The out value is discarded. Only the boolean result matters here.
            return list.DuplicatesFound(valueSelector, out TValueType duplicateValue);
        }

        /// <summary>
        /// Checks if duplicates are in the item, extracted from the item with the given selector
        /// </summary>
        /// <typeparam name="TItemType"></typeparam>
        /// <typeparam name="TValueType"></typeparam>
        /// <param name="list">List of items</param>
        /// <param name="valueSelector">Selector of which value to look for duplicates</param>
        /// <param name="duplicateValue">Duplicated value</param>
        /// <returns>True if duplicates found, false if no duplicates found</returns>
        public static bool DuplicatesFound<TItemType, TValueType>(this IList<TItemType> list, Func<TItemType, TValueType> valueSelector, out TValueType duplicateValue)
        {
            // duplicateValue is set before any early return, as out parameters require.
            duplicateValue = default(TValueType);
            if (list == null || list.Count < 2 || valueSelector == null)
                return false;

            // A List is used, not a HashSet, so the check is O(n²) and uses default equality. It
            // stops at the first duplicate, so later duplicates are not reported.
            var encountered = new List<TValueType>();
            foreach (TItemType item in list)
            {
                TValueType value = valueSelector(item);

                if (encountered.Contains(value))
                {
                    duplicateValue = value;
                    return true;
                }
                encountered.Add(value);
            }

            return false;
        }

        /// <summary>
        /// Checks if (string) duplicates are in a <see cref="IList{TItemType}"/>, extracted from the item with the given <paramref name="valueSelector"/>.
        /// String comparison is case-insensitive!
        /// </summary>
        /// <typeparam name="TItemType"></typeparam>
        /// <param name="list">List of items</param>
        /// <param name="valueSelector">Selector of which value to look for duplicates</param>
        /// <param name="duplicateValues">Duplicated values</param>
        /// <returns>True if duplicates found, false if no duplicates found</returns>
        public static bool DuplicateNamesFound<TItemType>(this IList<TItemType> list, Func<TItemType, string> valueSelector, out IList<string> duplicateValues)
        {
            // This stays null, not an empty list, whenever false is returned.
            duplicateValues = null;
            if (list == null || list.Count < 2 || valueSelector == null)
                return false;

            var encountered = new List<string>();
            var duplicate = new List<string>();
            foreach (TItemType item in list)
            {
                // A null name is treated as an empty string, so two nulls, or a null and "", count
                // as duplicates.
                string valueOrg = valueSelector(item) ?? string.Empty;
                // Case-folded for the comparison only; the stored duplicate keeps its original
                // casing. For "Abc", "abc", "ABC", the result is ["abc","ABC"].
                string value = valueOrg.ToLowerInvariant();

                if (encountered.Contains(value))
                {
                    // Every repeat after the first occurrence is added, so a value appearing three
                    // times gives two entries.
                    duplicate.Add(valueOrg);
                }
                else
                {
                    encountered.Add(value);
                }
            }

            if (duplicate.Count > 0)
            {
                duplicateValues = duplicate;
                return true;
            }

            return false;
        }



       /// <summary>
       /// An empty or null list returns true before the value is checked, so even a null
       /// valueToCheck counts as unique there.
       /// </summary>
       public static bool IsUnique<TItemType>(this IList<TItemType> list, string valueToCheck, Func<TItemType, string> valueSelector, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            if (list == null || list.Count == 0)
                return true;

            // On a non-empty list, an empty value or a null selector makes the result false.
            if (valueToCheck.IsNullOrEmpty() || valueSelector == null)
                return false;

            foreach (TItemType item in list)
            {
                string value = valueSelector(item);

                if (valueToCheck.Equals(value, comparison))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs a list of actions one after the other in the tread of the current synchronization context, 
        /// so one can update the GUI
        /// </summary>
        /// <param name="actions">Actions to run in line</param>
        /// <param name="completedAction">Run when the action have finished, can be null.</param>
        public static void RunInOrder(this IList<Action> actions, Action completedAction)
        {
            try
            {
                if (actions == null || actions.Count == 0)
                    return;

                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();

                // An unstarted task acts as the head of the chain, so the continuations are
                // attached before anything runs.
                var emptyTask = new Task(() => { });

                var task = emptyTask;

                for (int i = 0; i < actions.Count; i++)
                {
                    // The action is copied into a local, so each closure keeps its own action
                    // rather than the loop variable.
                    Action action = actions[i];

                    // Each step runs on the caller's synchronisation context in order, whether the
                    // previous one faulted or not. An exception in one action does not stop the rest.
                    task = task.ContinueWith((t) => { action(); }, scheduler);
                }

                // The completion action is also marshalled to the caller's synchronisation
                // context. FromCurrentSynchronizationContext throws when there is no current
                // context.
                task = task.ContinueWith((t) => { completedAction?.Invoke(); }, scheduler);

                // Kick Off
                emptyTask.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes elements from the list (equality tests using the list IEquality instance)
        /// </summary>
        /// <param name="list">List of strings</param>
        /// <param name="values">Values to remove from the list</param>
        public static void Remove(this IList<string> list, params string[] values)
        {
            // A null values array throws NullReferenceException. Each value removes only its first
            // occurrence.
            if (list != null && list.Count > 0 && values.Length != 0)
            {
                foreach (var value in values)
                {
                    list.Remove(value);
                }
            }
        }

        /// <summary>
        /// Adds the given <paramref name="value"/> to the list, in case it is not yet present.
        /// </summary>
        /// <param name="list">List of strings</param>
        /// <param name="value">Value to add</param>
        public static void AddOrIgnore(this IList<string> list, string value)
        {
            // Null values are never added. Contains uses the list's default string equality, which
            // is case-sensitive for List<string>.
            if (list != null && value != null && !list.Contains(value))
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index
        /// of the first occurrence within the entire by the predicate sorted List&lt;T&gt;.
        /// </summary>
        /// <typeparam name="T">Type of the elements of the list.</typeparam>
        /// <param name="list">Sorted list.</param>
        /// <param name="item">The item to search for.</param>
        /// <param name="compare">Compare function.</param>
        /// <returns>Zero-based index</returns>
        public static int BinarySearch<T>(this List<T> list, T item, Func<T, T, int> compare)
        {
            // The list must be sorted by the same compare function. Otherwise the result is
            // undefined.
            return list.BinarySearch(item, new BinarySearchComparer<T>(compare));
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, and returns the found item
        /// of the first occurrence within the entire by the predicate sorted List&lt;T&gt;. If no item was found no found the
        /// default return value is returned.
        /// </summary>
        /// <typeparam name="T">Type of the elements of the list.</typeparam>
        /// <param name="list">Sorted list.</param>
        /// <param name="item">The item to search for.</param>
        /// <param name="compare">Compare function.</param>
        /// <returns>Element item.</returns>
        public static T BinarySearchOrDefault<T>(this List<T> list, T item, Func<T, T, int> compare)
        {
            // A negative result is the bitwise complement of the insertion point, which means not
            // found.
            int index = list.BinarySearch(item, compare);

            // A not-found result and a stored default value cannot be told apart.
            if (index < 0)
                return default(T);

            return list[index];
        }

        /// <summary>
        /// Binary search comparer class.
        /// </summary>
        /// <typeparam name="T">Type of the elements.</typeparam>
        private class BinarySearchComparer<T> : IComparer<T>
        {
            private readonly Comparison<T> comparison;

            /// <summary>
            /// Initializes a new instance of the <see cref="BinarySearchComparer{T}"/> class.
            /// </summary>
            /// <param name="compare">The compare function.</param>
            public BinarySearchComparer(Func<T, T, int> compare)
            {
                // A null compare function fails here with ArgumentNullException when the comparer
                // is built.
                comparison = new Comparison<T>(compare.GetOrThrowIfNull(nameof(compare)));
            }

            /// <summary>
            /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            /// <returns></returns>
            public int Compare(T x, T y)
            {
                return comparison(x, y);
            }
        }
    }
}
