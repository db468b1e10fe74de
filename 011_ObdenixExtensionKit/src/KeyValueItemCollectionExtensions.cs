/*
 * Finds the value of the first key/value item with a given name, using ordinal, case-sensitive
 * comparison unless another comparison is passed.
 */
using System;

namespace Obdenix.ExtensionKit;

public static class KeyValueItemCollectionExtensions
{
    public static bool TryGetValue(this KeyValueItemCollection collection, string name, out string value)
        => TryGetValue(collection, name, StringComparison.Ordinal, out value);

    public static bool TryGetValue(this KeyValueItemCollection collection, string name, StringComparison comparisonType, out string value)
    {
        if (collection != null)
        {
            foreach (var keyValue in collection)
            {
                // Items with a null name are skipped; with no match or a null collection, value is
                // null and the result is false.
                if (keyValue.Name?.Equals(name, comparisonType) ?? false)
                {
                    value = keyValue.Value;
                    return true;
                }
            }
        }

        value = null;
        return false;
    }
}
