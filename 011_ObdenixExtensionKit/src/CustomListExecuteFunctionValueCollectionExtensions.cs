/*
 * Builds a plain list of the objects each function value decodes to via GetValue, keeping
 * collection order.
 */
using System.Collections.Generic;

namespace Obdenix.ExtensionKit;

public static class CustomListExecuteFunctionValueCollectionExtensions
{
    public static List<object> GetConvertedValues(this CustomListExecuteFunctionValueCollection collection)
    {
        var list = new List<object>();

        // A null collection gives an empty list, not null.
        if (collection != null)
        {
            foreach (var value in collection)
            {
                list.Add(value.GetValue());
            }
        }

        return list;
    }
}
