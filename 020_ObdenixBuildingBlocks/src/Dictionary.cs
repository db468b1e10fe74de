using System;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides a set of static methods for <see cref="Dictionary{String,String}"/>.
    /// </summary>
    public static class Dictionary
    {
        /// <summary>
        /// Tries to gets the value of the key specified. The key comparison uses the given string comparision.
        /// </summary>
        /// <param name="dictionary">The <see cref="Dictionary{String,String}"/>.</param>
        /// <param name="key">The key to search for.</param>
        /// <param name="comparisonType">The comparision type.</param>
        /// <param name="value">The value of the key, if ket was not found, the value of the parameter will be null.</param>
        /// <returns>True when key was found within dictionary, otherwise false.</returns>
        public static bool TryGetValue(this Dictionary<string, string> dictionary, string key, StringComparison comparisonType, out string value)
        {
            // A null dictionary gives false with a null value.
            if (dictionary != null)
            {
                // The dictionary is scanned linearly because its own lookup uses the comparer it
                // was built with; the first match in enumeration order wins, so several keys equal
                // under the chosen comparison give an unspecified one of them.
                foreach (var pair in dictionary)
                {
                    // The null-conditional skips pairs with a null key, and == true turns the
                    // nullable result into a plain bool.
                    if (pair.Key?.Equals(key, comparisonType) == true)
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }

            value = default(string);

            return false;
        }
    }
}
