using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obdenix
{
	/// <summary>
	/// Extension helpers over IEnumerable. Most members treat a null source or null delegate as
	/// empty rather than throwing; NotOfType and the parameterless Dump overloads are the
	/// exceptions.
	/// </summary>
	public static class EnumerableExtensions
	{

		/// <summary>
		/// Checks if the list of strings contains the value
		/// </summary>
		/// <param name="source">List to search in</param>
		/// <param name="value">Value to search for</param>
		/// <param name="comparisonType">String comparison type</param>
		/// <returns>Bool if value was found</returns>
		public static bool Contains(this IEnumerable<string> source, string value, StringComparison comparisonType)
		{
			// A null source yields false instead of throwing.
			if (source != null)
			{
				foreach (var s in source)
				{
					// A null element in the source throws NullReferenceException here, because
					// Equals is called on the element itself.
					if (s.Equals(value, comparisonType))
						return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Gets the index of the item satisfying the condition.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="source">Item to search in</param>
        /// <param name="predicate">Predicate used to check</param>
        /// <returns>Index of the item. -1 if none could be found.</returns>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            // A null source or predicate returns -1, the same as "not found".
            if (source != null && predicate != null)
            {
                // The index counts items as enumerated, so for an unordered source it is only
                // meaningful for that one enumeration.
                var i = 0;
                foreach (var item in source)
                {
                    if (predicate(item))
                        return i;

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns items which are not of the given type.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="source">Items to filter</param>
        /// <param name="typeToExclude">Type to exclude</param>
        /// <returns>Filtered items</returns>
        public static IEnumerable<T> NotOfType<T>(this IEnumerable<T> source, Type typeToExclude)
		{
			// There is no null check on source, and because this is an iterator the exception
			// surfaces on the first MoveNext, not at the call.
			foreach (T item in source)
			{
				// Boxing to object allows GetType on any T. A null element throws on the next
				// line.
				Object myItem = item;

				// In case of an exceptopn you probably tried to add null values to your list.
				if (myItem.GetType() != typeToExclude)
				{
					// The match is on the exact runtime type. Subclasses of typeToExclude are
					// still yielded.
					yield return (T)myItem;
				}
			}
		}

		/// <summary>
		/// Dump an IEnumerable collection into a string
		/// </summary>
		/// <param name="source">IEnumerable to dump</param>
		/// <returns>String dump</returns>
		public static string Dump<T>(this IEnumerable<T> source)
		{
			// A null element throws inside the lambda, even though the other overload would accept
			// it.
			return source.Dump(i => i.ToString());
		}

		/// <summary>
		/// Dump an IEnumerable collection into a string using the given conversion factory
		/// </summary>
		/// <param name="source">IEnumerable to dump</param>
		/// <param name="func">Converter</param>
		/// <returns>String dump</returns>
		public static string Dump<T>(this IEnumerable<T> source, Func<T, string> func)
		{
			// Each item ends with a line break, so three items give three lines plus a trailing
			// newline. An empty or null source gives an empty string.
			StringBuilder builder = new StringBuilder();

			if (source != null && func != null)
			{
				foreach (T item in source)
				{
					// AppendLine with a null string appends only the line break, so a converter
					// returning null leaves an empty line.
					builder.AppendLine(func(item));
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Dump an IEnumerable collection into an array
		/// </summary>
		/// <param name="source">IEnumerable to dump</param>
		/// <returns>Array of strings</returns>
		public static string[] DumpToArray<T>(this IEnumerable<T> source)
		{
			// A null element throws NullReferenceException inside this lambda.
			return source.DumpToArray(i => i.ToString());
		}

		/// <summary>
		/// Dump an IEnumerable collection into an array
		/// </summary>
		/// <param name="source">IEnumerable to dump</param>
		/// <param name="func">Converter</param>
		/// <returns>Array of strings</returns>
		public static string[] DumpToArray<T>(this IEnumerable<T> source, Func<T, string> func)
		{
			List<string> list = new List<string>();

			if (source != null && func != null)
			{
				foreach (T item in source)
				{
					list.Add(func(item));
				}
			}

			// An empty array is returned, never null, for a null source or converter.
			return list.ToArray();
		}

		/// <summary>
		/// Executes the given action for each item
		/// </summary>
		/// <param name="source">List</param>
		/// <param name="action">Action to execute</param>
		/// <returns>List so you can chain calls</returns>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			// This runs eagerly, unlike the Func overloads below. The source is enumerated once
			// and returned unchanged for chaining.
			if (source != null && action != null)
			{
				foreach (T item in source)
					action(item);
			}

			// A null source is returned as null, so chained calls must handle null.
			return source;
		}



		/// <summary>
		/// Executes the given action for each item
		/// </summary>
		/// <param name="source">List</param>
		/// <param name="action">Action to execute</param>
		/// <returns>List so you can chain calls</returns>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<int, T> action)
		{
			// The index starts at 0 and increments per enumerated item.
			if (source != null && action != null)
			{
				int index = 0;
				foreach (T item in source)
					action(index++, item);
			}

			return source;
		}


		/// <summary>
		/// Executes the given action for each item
		/// </summary>
		/// <param name="source">List</param>
		/// <param name="action">Action to execute</param>
		/// <returns>List so you can chain calls</returns>
		public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<T, TResult> action)
		{
			// These are lazy iterators: the action does not run until the result is enumerated,
			// and it runs again on every enumeration.
			if (source != null && action != null)
			{
				foreach (T item in source)
					yield return action(item);
			}
		}

		/// <summary>
		/// Executes the given action for each item
		/// </summary>
		/// <param name="source">List</param>
		/// <param name="action">Action to execute</param>
		/// <returns>List so you can chain calls</returns>
		public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<int, T, TResult> action)
		{
			// The lazy overload with an index, starting at 0 for each new enumeration.
			if (source != null && action != null)
			{
				int index = 0;
				foreach (T item in source)
					yield return action(index++, item);
			}
		}

		/// <summary>
		/// Executes the given action for each item backwards
		/// </summary>
		/// <param name="source">List</param>
		/// <param name="action">Action to execute</param>
		/// <returns>List so you can chain calls</returns>
		public static IEnumerable<T> ForEachBackwards<T>(this IEnumerable<T> source, Action<T> action)
		{
			if (source != null && action != null)
			{
				// The source is materialised first so it can be walked from the end. An infinite
				// source never returns.
				List<T> list = source.ToList();
				for (int i = list.Count - 1; i >= 0; i--)
				{
					action(list[i]);
				}
			}

			return source;
		}

		/// <summary>
		/// Gets the value with the given key, otherwise returns default value
		/// </summary>
		/// <typeparam name="T">Type of value</typeparam>
		/// <param name="value">IEnumerable</param>
		/// <param name="key">Key to search</param>
		/// <param name="comparisonType">Type of comparison</param>
		/// <returns>Value</returns>

		public static T GetOrDefault<T>(this IEnumerable<KeyValuePair<string, T>> value, string key, StringComparison comparisonType)
		{
			// A linear scan that returns the first matching key. A later duplicate key is never
			// reached.
			if (value != null)
			{
				foreach (KeyValuePair<string, T> item in value)
				{
					// A null key in a pair throws NullReferenceException. A null search key
					// matches nothing.
					if (item.Key.Equals(key, comparisonType))
						return item.Value;
				}
			}

			// A missing key and a stored default value cannot be told apart.
			return default(T);
		}


		/// <summary>
		/// Gets the value with the given key, otherwise returns default value. For lowercased key passed in lookup
		/// </summary>
		/// <typeparam name="T">Type of value</typeparam>
		/// <param name="value">IEnumerable</param>
		/// <param name="key">Key to search</param> 
		/// <returns>Value</returns>

		public static T GetOrDefaultIfLowercasedKey<T>(this IEnumerable<KeyValuePair<string, T>> value, string key)
		{
			// Only the stored keys are lowercased. The search key must already be lowercase, so
			// "ABC" never matches anything.
			if (value != null)
			{
				foreach (KeyValuePair<string, T> item in value)
				{
					// ToLowerInvariant allocates a string per item on each lookup.
					if (item.Key.ToLowerInvariant().Equals(key))
						return item.Value;
				}
			}

			return default(T);
		}

        /// <summary>
        /// Gets only the first item of teh source, if there is one.
        /// Basically it is like source.Take(1).
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="source">Source items</param>
        /// <returns>First item of the source.</returns>
        public static IEnumerable<T> OnlyFirst<T>(this IEnumerable<T> source)
        {
            // A null source yields nothing instead of throwing.
            if (source != null)
            {
                foreach (var item in source)
                {
                    // The break stops enumeration after one item, so the rest of a lazy source is
                    // never evaluated.
                    yield return item;
                    break;
                }
            }
        }
    }
}
