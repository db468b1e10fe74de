/*
 * Converts between MoonSharp values and custom list parameter and result types.
 * ToFunctionParameters turns script arguments into primitives, CustomListObjectElement or
 * CustomListObjectElementCollection objects, or null, and rejects anything else. ToReturnValue
 * maps a result list to nil, one value or a tuple. Tables of tables become collections and other
 * tables become single elements keyed by string keys; object and list userdata are copied property
 * by property. The ToTable methods go the other way, with string keys for elements and 1-based
 * integer keys for collections.
 */
using Obdenix.Runtime.Scripting;
using MoonSharp.Interpreter;
using Obdenix.ExtensionKit;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Web.Core;

internal static class WebCustomListScriptingExtensions
{
    public static List<object> ToFunctionParameters(IEnumerable<DynValue> dynValParameters)
    {
        var parameters = new List<object>();
        foreach (DynValue dynValParameter in dynValParameters ?? Enumerable.Empty<DynValue>())
        {
            // Primitives are tried first, so strings and numbers never reach the table or userdata
            // branches.
            if (dynValParameter.TryConvertToPrimitiveValue(out object value))
            {
                parameters.Add(value);
            }
            else if (dynValParameter.Type == DataType.Table
                     && dynValParameter.Table?.ToCustomListObjectElementOrCollection() is { } element)
            {
                parameters.Add(element);
            }
            else if (dynValParameter.Type == DataType.UserData
                     && dynValParameter.UserData.Object is ObjectElementUserData objectElementUserData
                     && TryCreateCustomListObjectElement(objectElementUserData, out var objectElement))
            {
                parameters.Add(objectElement);
            }
            else if (dynValParameter.Type == DataType.UserData
                     && dynValParameter.UserData.Object is ListElementUserData list
                     && TryCreateCustomListObjectElementCollection(list, out var objectElementCollection))
            {
                parameters.Add(objectElementCollection);
            }
            else if (dynValParameter.Type is DataType.Nil or DataType.Void)
            {
                parameters.Add(null);
            }
            else
            {
                // Functions, coroutines and unsupported userdata abort the call with this script
                // error.
                throw new ScriptRuntimeException("Only primitive data types, tables and lists are allowed as parameter types.");
            }
        }

        return parameters;
    }

    public static DynValue ToReturnValue(Script script, IReadOnlyList<object> values)
    {
        // No results give nil, [5] gives the value 5, and [1, "a"] gives a two-value tuple that
        // Lua receives as multiple returns.
        return values switch
        {
            null or { Count: 0 } => DynValue.Nil,
            { Count: 1 } => ToDynValue(values[0], script),
            _ => DynValue.NewTuple(values.Select(value => ToDynValue(value, script)).ToArray()),
        };
    }

    public static object ToCustomListObjectElementOrCollection(this Table table)
    {
        if (table is null)
        {
            return null;
        }
        else if (table.Values.All(row => row.Type == DataType.Table))
        {
            CustomListObjectElementCollection collection = new CustomListObjectElementCollection();
            // Only pair values are used, so the table's keys are dropped.
            foreach (TablePair pair in table.Pairs)
            {
                collection.Add(pair.Value.Table.ToCustomListObjectElement());
            }
            return collection;
        }
        else
        {
            return table.ToCustomListObjectElement();
        }
    }

    public static CustomListObjectElement ToCustomListObjectElement(this Table table)
    {
        if (table is null)
        {
            return null;
        }

        CustomListObjectElement objectElement = new CustomListObjectElement();
        foreach (TablePair pair in table.Pairs)
        {
            // Only non-blank string keys with primitive values are kept: {1, name="x", sub={}}
            // yields an element holding just name.
            if (pair.Key.Type == DataType.String
                && pair.Key.String.IsNotNullOrWhiteSpace()
                && pair.Value.TryConvertToPrimitiveValue(out object primitiveValue))
            {
                objectElement.Add(pair.Key.String, primitiveValue);
            }
        }

        return objectElement;
    }

    public static DynValue ToTable(this CustomListObjectElement objectElement, Script script)
    {
        DynValue table = DynValue.NewTable(script);
        if (objectElement?.Values is not null)
        {
            foreach (var item in objectElement)
            {
                table.Table.Set(item.Key, item.Value.ToDynValue());
            }
        }
        return table;
    }

    public static DynValue ToTable(this CustomListObjectElementCollection collectionElement, Script script)
    {
        DynValue table = DynValue.NewTable(script);
        if (collectionElement is not null)
        {
            // Lua sequences start at 1, so the first element goes to index 1 and the # operator on
            // the result counts the elements.
            int count = 1;
            foreach (var objectElement in collectionElement)
            {
                table.Table.Set(count++, objectElement.ToTable(script));
            }
        }
        return table;
    }

    private static bool TryCreateCustomListObjectElement(ObjectElementUserData userData, out CustomListObjectElement objectElement)
    {
        // A null userdata, value or property list returns false, letting ToFunctionParameters try
        // its next branch and finally throw.
        if (userData?.Value?.Properties is not null)
        {
            objectElement = new CustomListObjectElement();
            foreach (DataElement dataElement in userData.Value.Properties)
            {
                objectElement.Add(dataElement.Name, dataElement.Value);
            }

            return true;
        }

        objectElement = null;
        return false;
    }

    private static bool TryCreateCustomListObjectElementCollection(ListElementUserData userData, out CustomListObjectElementCollection objectElementCollection)
    {
        if (userData?.Value?.Items is not null)
        {
            objectElementCollection = new CustomListObjectElementCollection();
            foreach (ObjectElement objectElement in userData.Value.Items.Cast<ObjectElement>())
            {
                // Items with null Properties are skipped, so the collection can be shorter than
                // Items.
                if (objectElement.Properties is not null)
                {
                    CustomListObjectElement element = new CustomListObjectElement();
                    foreach (DataElement dataElement in objectElement.Properties)
                    {
                        element.Add(dataElement.Name, dataElement.Value);
                    }
                    objectElementCollection.Add(element);
                }
            }

            return true;
        }

        objectElementCollection = null;
        return false;
    }

    private static DynValue ToDynValue(object value, Script script)
    {
        // Elements and collections become Lua tables; any other value, null included, goes to the
        // general ToDynValue extension.
        return value is CustomListObjectElement objectElement
            ? objectElement.ToTable(script)
            : value is CustomListObjectElementCollection collectionElement
                ? collectionElement.ToTable(script)
                : value.ToDynValue();
    }
}
