using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// Provides list extension functions.
	/// </summary>
	public static class ListExtensions
	{
		/// <summary>
		/// Checks if a specified value is unique in an item list.
		/// </summary>
		/// <typeparam name="TItemType">The type of the item list items.</typeparam>
		/// <typeparam name="TValueType">The type of the value to check.</typeparam>
		/// <param name="list">The item list to check.</param>
		/// <param name="valueToCheck">The value to check.</param>
		/// <param name="valueSelector">
		/// A function to return a value from a list item object.
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified value is unique in the specified item list otherwise
		/// <c>false</c>.
		/// </returns>
		public static bool IsUnique<TItemType, TValueType>(this IList<TItemType> list, TValueType valueToCheck, 
			Func<TItemType, TValueType> valueSelector)
		{
			// An empty or null list, or a null selector, counts any value as unique.
			if(list == null || list.Count == 0 || valueSelector == null)
				return true;

			foreach (var item in list)
			{
				var value = valueSelector(item);
				// The default equality comparer is used, so string IDs are compared
				// case-sensitively and by ordinal value.
				if (EqualityComparer<TValueType>.Default.Equals(valueToCheck, value))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Sorts items of a list by a key.
		/// </summary>
		/// <typeparam name="T">The type of the items in the list.</typeparam>
		/// <param name="list">The list with the items to sort.</param>
		/// <param name="keySelector">
		/// A function to return the sort key of an item.
		/// </param>
		/// <returns>
		/// A list containing the items of the original list sorted by the specified key.
		/// </returns>
		public static IList<T> Sort<T>(this IList<T> list, Func<T, string> keySelector)
		{
			// Lists with fewer than two items are returned as they are, not copied, so the caller
			// may get the same instance back.
			if(list == null || list.Count < 2 || keySelector == null)
				return list;

			// Keys are compared using the current culture; duplicate keys keep their original
			// order and null keys sort first.
			var sortList = new List<KeyValuePair<string, T>>();
			foreach (var item in list)
				sortList.Add(new KeyValuePair<string, T>(keySelector(item), item));
			sortList = sortList.OrderBy(kvp => kvp.Key, StringComparer.CurrentCulture).ToList();

			var results = new List<T>();
			foreach(var kvp in sortList)
				results.Add(kvp.Value);

			return results;
		}
	}
}
