/*
 * Null-tolerant dictionary helpers: an upserting merge, lookups that return default(TValue)
 * instead of throwing, and string-key lookups that use a chosen StringComparison by scanning every
 * entry rather than hashing.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Designer
{
    internal static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> value, IDictionary<TKey, TValue> items)
        {
            if (value != null)
            {
                // Keys already present are overwritten, so on a clash the value from items wins; a
                // null target dictionary makes the whole call a no-op.
                foreach (KeyValuePair<TKey, TValue> item in items)
                {
                    if (value.ContainsKey(item.Key))
                    {
                        value[item.Key] = item.Value;
                    }
                    else
                    {
                        value.Add(item.Key, item.Value);
                    }
                }
            }
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> value, TKey key)
        {
            if (value != null && value.TryGetValue(key, out TValue foundValue))
            {
                return foundValue;
            }

            return default(TValue);
        }

        public static TValue GetOrDefault<TValue>(this IDictionary<string, TValue> value, string key, StringComparison comparisonType)
        {
            if (value != null)
            {
                // Returns the first match in enumeration order, so if keys such as Name and name
                // both exist under OrdinalIgnoreCase the result depends on that order.
                foreach (KeyValuePair<string, TValue> item in value)
                {
                    if (item.Key.Equals(key, comparisonType))
                    {
                        return item.Value;
                    }
                }
            }

            return default(TValue);
        }
        
        public static bool ContainsKey<TValue>(this IDictionary<string, TValue> value, string key, StringComparison comparisonType, out string key2)
        {
            if (value != null)
            {
                foreach (string key_ in value.Keys)
                {
                    if (key_.Equals(key, comparisonType))
                    {
                        // key2 carries the key as stored, e.g. a search for name with
                        // OrdinalIgnoreCase yields Name, which the exact-match indexer can then
                        // use.
                        key2 = key_;
                        return true;
                    }
                }
            }

            key2 = null;
            return false;
        }
        
    }
}
