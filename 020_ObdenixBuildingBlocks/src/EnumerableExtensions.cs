using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Null-tolerant sequence helpers. Most methods treat a null source or a null delegate as an
    /// empty sequence rather than throwing, but OnlyFirst, OfTypeOrBaseType, NotOfTypeOrBaseType
    /// and FirstIndexOfType throw ArgumentNullException for a null source.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Determines whether a sequence contains a value based on the specified comparison type.
        /// </summary>
        /// <param name="source">The source sequence.</param>
        /// <param name="value">The value to search.</param>
        /// <param name="comparisonType">The comparison type.</param>
        /// <returns><c>true</c> if the source sequence contains the value; otherwise <c>false</c>.</returns>
        public static bool Contains(this IEnumerable<string> source, string value, StringComparison comparisonType)
        {
            // A null source returns false instead of throwing.
            if (source != null)
            {
                foreach (var s in source)
                {
                    // Equals is called on each item, so a null item in the sequence throws
                    // NullReferenceException even when the value searched for is null.
                    if (s.Equals(value, comparisonType))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a string from a sequence by concatenating their item's string representation and a newline after each item.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source to dump.</param>
        /// <returns>The sequence as <see cref="string"/> value.</returns>
        public static string Dump<T>(this IEnumerable<T> source)
        {
            // The default formatter calls ToString on each item, so a null item throws here.
            return Dump(source, item => item.ToString());
        }

        /// <summary>
        /// Creates a string from a seqence by concatenating their item's string representation, based on the function provided, and a newline after each item.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source to dump.</param>
        /// <param name="func">The function to get the string value.</param>
        /// <returns>The sequence as <see cref="string"/> value.</returns>
        public static string Dump<T>(this IEnumerable<T> source, Func<T, string> func)
        {
            var result = new StringBuilder();

            // A null source or formatter gives an empty string, never null.
            if (source != null && func != null)
            {
                foreach (var item in source)
                {
                    // AppendLine adds a newline after every item, including the last, so three
                    // items give three lines and a trailing newline.
                    result.AppendLine(func(item));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Creates a string array from a sequence by each item's string representation.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source to dump.</param>
        /// <returns>The sequence as <see cref="string"/> array.</returns>
        public static string[] DumpToArray<T>(this IEnumerable<T> source)
        {
            // The default formatter calls ToString on each item, so a null item throws here.
            return DumpToArray(source, item => item.ToString());
        }

        /// <summary>
        /// Creates a string array from a seqence by each item's string representation, based on the function provided.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source to dump.</param>
        /// <param name="func">The function to get the string value.</param>
        /// <returns>The sequence as <see cref="string"/> value.</returns>
        public static string[] DumpToArray<T>(this IEnumerable<T> source, Func<T, string> func)
        {
            var list = new List<string>();

            // A null source or formatter gives an empty array, never null.
            if (source != null && func != null)
            {
                foreach (var item in source)
                {
                    list.Add(func(item));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Peforms an action for each item of the sequence.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source sequence.</param>
        /// <param name="action">The action to perform for each item.</param>
        /// <returns>The processed sequence.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The loop runs at once, not lazily, and the source is returned unchanged so calls can
            // be chained; a null source is returned as null.
            if (source != null && action != null)
            {
                foreach (var item in source)
                    action(item);
            }

            return source;
        }

        /// <summary>
        /// Peforms an action for each item of the sequence, including the index.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source sequence.</param>
        /// <param name="action">The action to perform for each item.</param>
        /// <returns>The processed sequence.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<int, T> action)
        {
            // The index starts at zero and counts the items actually enumerated, so the action
            // sees 0, 1, 2 for three items.
            if (source != null && action != null)
            {
                var index = 0;
                foreach (var item in source)
                    action(index++, item);
            }

            return source;
        }

        /// <summary>
        /// Performs an action or function for each item of the sequence.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="source">The source sequence.</param>
        /// <param name="action">The action to perform for each item.</param>
        /// <returns>The processed sequence.</returns>
        public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<T, TResult> action)
        {
            // This overload is an iterator, so nothing runs until the result is enumerated, and
            // each enumeration calls the function again for every item. A null source or function
            // yields an empty sequence.
            if (source != null && action != null)
            {
                foreach (var item in source)
                    yield return action(item);
            }
        }

        /// <summary>
        /// Performs an action or function for each item of the sequence, including the index.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="source">The source sequence.</param>
        /// <param name="action">The action to perform for each item.</param>
        /// <returns>The processed sequence.</returns>
        public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<int, T, TResult> action)
        {
            // This overload is lazy like the one above, and the index restarts at zero on every
            // new enumeration.
            if (source != null && action != null)
            {
                var index = 0;
                foreach (var item in source)
                    yield return action(index++, item);
            }
        }

        /// <summary>
        /// Peforms an action for each item of the sequence in reversed order.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="source">The source sequence.</param>
        /// <param name="action">The action to perform for each item.</param>
        /// <returns>The processed sequence.</returns>
        public static IEnumerable<T> ForEachBackwards<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source != null && action != null)
            {
                // The source is copied to a list first because a plain sequence cannot be walked
                // backwards; a lazy source is enumerated once here, and the original source is
                // still what gets returned.
                var list = source.ToList();
                for (var i = list.Count - 1; i >= 0; i--)
                    action(list[i]);
            }

            return source;
        }

        /// <summary>
        /// Gets value according to the specified key from a sequence of <see cref="KeyValuePair{String,T}"/> that uses the specified string comparision.
        /// If the key does not exist, the default value will returned.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="value">The key/value sequence.</param>
        /// <param name="key">The key to search.</param>
        /// <param name="comparisonType">The comparison type.</param>
        /// <returns>The value of the key or a default value if the key does not exist.</returns>
        public static T GetOrDefault<T>(this IEnumerable<KeyValuePair<string, T>> value, string key, StringComparison comparisonType)
        {
            // The first matching pair wins, so a later duplicate key is never returned.
            if (value != null)
            {
                foreach (var pair in value)
                {
                    // A null key in any pair throws NullReferenceException when it is reached.
                    if (pair.Key.Equals(key, comparisonType))
                        return pair.Value;
                }
            }

            return default;
        }

        /// <summary>
        /// Gets value according to the specified key from a sequence of <see cref="KeyValuePair{String,T}"/> with a lower cased key.
        /// If the key does not exist, the default value will returned.
        /// </summary>
        /// <typeparam name="T">The type of the sequence.</typeparam>
        /// <param name="value">The key/value sequence with lower cased keys.</param>
        /// <returns>The value of the key or a default value if the key does not exist.</returns>
        public static T GetOrDefaultIfLowercasedKey<T>(this IEnumerable<KeyValuePair<string, T>> value, string key)
        {
            if (value != null)
            {
                foreach (var pair in value)
                {
                    // Only the stored key is lowercased, and the search key is compared ordinally
                    // as given, so a search key with capitals never matches.
                    if (pair.Key.ToLowerInvariant().Equals(key))
                        return pair.Value;
                }
            }

            return default;
        }

        /// <summary>
        /// Returns the first value of an enumerable as an enumerable.
        /// </summary>
        /// <typeparam name="T">The elements of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>An ienumerable of the first element or of the default value if the source is empty.</returns>
        public static IEnumerable<T> OnlyFirst<T>(this IEnumerable<T> source)
        {
            // This check sits inside an iterator, so a null source throws only when the result is
            // first enumerated, not when OnlyFirst is called.
            source.ThrowIfNull(nameof(source));

            using (var enumerator = source.GetEnumerator())
            {
                // The result always holds exactly one item; an empty source yields a single
                // default value such as null or 0.
                if (enumerator.MoveNext())
                    yield return enumerator.Current;
                else
                    yield return default;
            }
        }

        /// <summary>
        /// Filters the elements of an IEnumerable based on a specified type.
        /// </summary>
        /// <typeparam name="TResult">The type to filter the elements of the sequence on.</typeparam>
        /// <param name="source">The IEnumerable whose elements to filter.</param>
        /// <returns>An IEnumerable&lt;TResult&gt; that contains elements from the input sequence of type TResult.</returns>
        public static IEnumerable<TResult> OfTypeOrBaseType<TResult>(this System.Collections.IEnumerable source)
        {
            // The null check is deferred until enumeration, as in OnlyFirst.
            source.ThrowIfNull(nameof(source));

            foreach (var item in source)
            {
                // The is-pattern accepts derived types and interfaces and drops null items.
                if (item is TResult result)
                    yield return result;
            }
        }

        /// <summary>
        /// Filters the elements of an IEnumerable based on a specified type.
        /// </summary>
        /// <typeparam name="T">IEnumerables element type to exclude at filtering.</typeparam>
        /// <typeparam name="TBaseResult">The base type to filter the elements of the sequence on.</typeparam>
        /// <param name="source">The IEnumerable whose elements to filter.</param>
        /// <returns>An IEnumerable&lt;TResult&gt; that contains elements from the input sequence of type TResult.</returns>
        public static IEnumerable<TBaseResult> NotOfTypeOrBaseType<T, TBaseResult>(this System.Collections.IEnumerable source)
        {
            // The null check is deferred until enumeration, as in OnlyFirst.
            source.ThrowIfNull(nameof(source));

            foreach (var item in source)
            {
                // An item is dropped when it is a T, even if it is also a TBaseResult, and null
                // items are always dropped.
                if (!(item is T) && item is TBaseResult result)
                    yield return result;
            }
        }

        /// <summary>
        /// Returns the first element of the type or -1. 
        /// </summary>
        /// <typeparam name="T">The type to filter for.</typeparam>
        /// <param name="source">The source to be filtered.</param>
        /// <returns>Returns the first element of the type or -1. </returns>
        public static int FirstIndexOfType<T>(this System.Collections.IEnumerable source) where T : class
        {
            // Unlike the iterators above, this method runs at once, so a null source throws
            // immediately.
            source.ThrowIfNull(nameof(source));

            var index = 0;
            foreach (var item in source)
            {
                // The match includes types derived from T; null items are never matched but still
                // count toward the index.
                if (item is T)
                    return index;

                index++;
            }

            return -1;
        }
    }
}
