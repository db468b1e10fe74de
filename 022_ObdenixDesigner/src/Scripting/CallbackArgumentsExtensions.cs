using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting;

/// <summary>
/// provides extensions for <see cref="CallbackArguments"/>
/// </summary>
internal static class CallbackArgumentsExtensions
{
    /// <summary>
    /// Tries to makes a list out of the <see cref="CallbackArguments"/> object.
    /// </summary>
    /// <param name="value">CallbackArguments to make a list out of.</param>
    /// <returns>List of <see cref="DynValue"/> or an empty list, if value is not a list nor a table.</returns>
    public static IEnumerable<DynValue> ToFlatList(this CallbackArguments value)
    {
        // A null argument set gives an empty list rather than throwing.
        return value is null ? [] : MakeList(value.GetArray());
    }

    /// <summary>
    /// Makes a list out of the arguments object.
    /// </summary>
    /// <param name="args"><see cref="DynValue"/>s to make a flat list out of.</param>
    /// <returns>List of <see cref="DynValue"/> with non-list/non-table values.</returns>
    private static IEnumerable<DynValue> MakeList(this DynValue[] args)
    {
        var result = new List<DynValue>();
        if (args is not null)
        {
            foreach (var item in args)
            {
                switch (item.Type)
                {
                    case DataType.Table:
                        // Table values are added without recursion, so nested tables stay as
                        // single table values.
                        result.AddRange(item.Table.Values);
                        break;
                    case DataType.Tuple:
                        result.AddRange(item.Tuple);
                        break;
                    case DataType.Function or DataType.ClrFunction:
                        // Function arguments are called with no arguments and their result is
                        // flattened one more level; a function that returns a function triggers
                        // another call.
                        result.AddRange(MakeList(new[] { item.Type == DataType.ClrFunction ? item.Callback.Invoke(null, new DynValue[0]) : item.Function.Call() }));
                        break;
                    default:
                        result.Add(item);
                        break;
                }
            }
        }
        return result;
    }
}
