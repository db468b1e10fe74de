/*
 * Looks up a resource by key without throwing. A null dictionary or name, an exception from the
 * indexer, a missing key and a resource whose value is null all give false with result set to
 * null.
 */
using System.Windows;

namespace Obdenix.Runtime
{
    static class ResourceDictionaryExtensions
    {
        public static bool TryGetValue(this ResourceDictionary value, string name, out object result)
        {
            result = null;

            if (value != null && name != null)
            {
                try
                {
                    result = value[name];
                }
                catch { }
            }

            return result != null;
        }
    }
}
