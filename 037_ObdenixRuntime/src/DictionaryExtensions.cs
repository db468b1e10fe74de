using System;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Adds items of a dictionary to another dictionary. Existing items of the base-dictionary will be overwritten.
		/// </summary>
		/// <typeparam name="TKey">Key of dictionary.</typeparam>
		/// <typeparam name="TValue">Value of dictionary.</typeparam>
		/// <param name="value">Base dictionary.</param>
		/// <param name="items">Items to add to the base dictionary.</param>
		public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> value, IDictionary<TKey, TValue> items)
		{
			// A null base dictionary is ignored without error.
			if (value != null)
			{
				foreach (KeyValuePair<TKey, TValue> item in items)
				{
					if (value.ContainsKey(item.Key))
						value[item.Key] = item.Value;
					else
						value.Add(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// Gets value of a specific key of a dictionary.
		/// </summary>
		/// <typeparam name="TKey">Key of dictionary.</typeparam>
		/// <typeparam name="TValue">Value of dictionary.</typeparam>
		/// <param name="value">Dictionary to get value of.</param>
		/// <param name="key">Key to search.</param>
		/// <returns>Value of the key.</returns>
		public static TValue? GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> value, TKey key)
		{
			// Returns default both for a null dictionary and a missing key, so a stored default
			// value cannot be told apart.
			if (value != null && value.TryGetValue(key, out var found))
			{
				return found;
			}

			return default(TValue);
		}

		/// <summary>
		/// Gets value of a specific key of a dictionary.
		/// </summary>
		/// <typeparam name="TValue">Value of dictionary.</typeparam>
		/// <param name="value">Dictionary to get value of.</param>
		/// <param name="key">Key to search.</param>
		/// <param name="comparisonType">String compairson type; (i. e. StringComparison.InvariantCultureIgnoreCase).</param>
		/// <returns>Value of the key.</returns>
		public static TValue? GetOrDefault<TValue>(this IDictionary<string, TValue> value, string key, StringComparison comparisonType)
		{
			if (value != null)
			{
				// Linear scan. Under a case-insensitive comparison several keys can match, and the
				// first one enumerated wins.
				foreach (KeyValuePair<string, TValue> keyValuePair in value)
				{
					if (keyValuePair.Key.Equals(key, comparisonType))
					{
						return keyValuePair.Value;
					}
				}
			}

			return default(TValue);
		}

		/// <summary>
		/// Determines whether the System.Collections.Generic.IDictionary`2 contains an element with the specified key.
		/// </summary>
		/// <typeparam name="TValue">Value of dictionary.</typeparam>
		/// <param name="value">Dictionary to get value of.</param>
		/// <param name="key">Key to search.</param>
		/// <param name="comparisonType">String compairson type; (i. e. StringComparison.InvariantCultureIgnoreCase).</param>
		/// <param name="key2">Returns key (can difference from 'key' if 'comparisonType' is not StringComparison.Ordinal)</param>
		/// <returns>True if the key was found.</returns>
		public static bool ContainsKey<TValue>(this IDictionary<string, TValue>? value, string key, StringComparison comparisonType, out string? key2)
		{
			// key2 returns the key as stored, which can differ in case from the one searched. It
			// is null when nothing matches.
			if (value != null)
			{
				foreach (string item in value.Keys)
				{
					if (item.Equals(key, comparisonType))
					{
						key2 = item;
						return true;
					}
				}
			}

			key2 = null;
			return false;
		}
	}
}
