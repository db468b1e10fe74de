/*
 * Adds to StringDictionary a check for several candidate keys at once, which reports the first one
 * present in the order given.
 */
using System.Collections.Specialized;

namespace ERPConnect.XtractQL
{
    public static class StringDictionaryExtensions
    {
        public static bool ContainsKey(this StringDictionary value, params string[] keys)
        {
            return ContainsKey(value, keys, out _);
        }

        /// <summary>
        /// A null dictionary or key array returns false with foundKey null; with keys A and B where
        /// only B exists, the result is true and foundKey is B.
        /// </summary>
        public static bool ContainsKey(this StringDictionary value, string[] keys, out string foundKey)
        {
            if (value != null && keys != null)
            {
                foreach (string key in keys)
                {
                    if (value.ContainsKey(key))
                    {
                        foundKey = key;
                        return true;
                    }
                }
            }

            foundKey = null;
            return false;
        }
    }
}
