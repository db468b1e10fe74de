/*
 * Converts MoonSharp DynValue values back into designer data and plain CLR objects.
 * ToMemberDescriptor infers a descriptor from a runtime Lua value, and ToObjectElement copies a
 * Lua table into a flat ObjectElementInfo. ToObjectValue unwraps a value and can turn tables and
 * tuples into typed arrays. GetOrThrowIfBadArgument checks function arguments and resolves
 * function values by calling them. Nil and NaN are treated as "no value" throughout.
 */
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Designer.Helpers;
using System.Reflection;

namespace Obdenix.Designer.Scripting;

internal static class DynValueExtensions
{
    /// <summary>
    /// Returns null for values that cannot be described, such as nil, functions or tuples, so
    /// callers must handle a missing descriptor.
    /// </summary>
    public static IMemberDescriptor? ToMemberDescriptor(this DynValue value, string name)
    {
        // Userdata is described only when it is a DynamicUserData other than MainUserData that
        // wraps a DataElementInfo. Even then a list gets the general ListElementDescriptor, not
        // its specialised one. Any Lua table is described as an object.
        return value.Type switch
        {
            DataType.String => new PrimitiveElementDescriptor<string>(name),
            DataType.Number => new PrimitiveElementDescriptor<double>(name),
            DataType.Boolean => new PrimitiveElementDescriptor<bool>(name),
            DataType.UserData when value.UserData.Object is DynamicUserData dynamicUserData
                                   and not MainUserData
                                   && dynamicUserData.Value is DataElementInfo dataElement => dataElement switch
            {
                ListElementInfo element => new ListElementDescriptor(name),
                ObjectElementInfo element => new ObjectElementDescriptor(name),
                _ => null
            },
            DataType.Table => new ObjectElementDescriptor(name),
            _ => null
        };
    }

    public static ObjectElementInfo ToObjectElement(this DynValue value)
    {
        // The null check runs before the type test, so a null value and a non-table value fail in
        // different ways.
        if (value.GetOrThrowIfNull(nameof(value)).Type != DataType.Table)
        {
            throw new ScriptRuntimeException("Value must of type Table.");
        }

        var element = new ObjectElementInfo
        {
            Name = string.Empty
        };
        // Only string keys with string, number or boolean values are copied, and every other pair
        // is skipped without error. For example, {a=1, b="x", [1]=true, c={}} yields a=1 and
        // b="x"; [1] is dropped because its key is a number, and c because its value is a table.
        foreach (var keyValuePair in value.Table.Pairs)
        {
            switch (keyValuePair.Key.Type, keyValuePair.Value.Type)
            {
                case (DataType.String, DataType.String):
                    // A null string value is stored as an empty string.
                    element.AddOrIgnore(
                        DataElementInfo.Create(keyValuePair.Key.String, keyValuePair.Value.String ?? string.Empty)
                    );
                    break;
                case (DataType.String, DataType.Number):
                    element.AddOrIgnore(DataElementInfo.Create(keyValuePair.Key.String, keyValuePair.Value.Number));
                    break;
                case (DataType.String, DataType.Boolean):
                    element.AddOrIgnore(DataElementInfo.Create(keyValuePair.Key.String, keyValuePair.Value.Boolean));
                    break;
            }
        }

        return element;
    }

    public static object? ToObjectValue(this DynValue value)
    {
        // Nil and NaN return null, as does any type with no case below, such as a function.
        if (value != null && !value.IsNilOrNan())
        {
            switch (value.Type)
            {
                case DataType.String:
                    return value.String;
                case DataType.Number:
                    return value.Number;
                case DataType.Boolean:
                    return value.Boolean;
                case DataType.UserData:
                    return value.UserData.Object;
                case DataType.Table:
                    return value.Table;
                case DataType.Tuple:
                    return value.Tuple;
            }
        }

        return default(object);
    }

    public static object? ToObjectValue(this DynValue value, Type? targetType)
    {
        // A Table, or the DynValue[] of a Tuple, is turned into a CLR array. Without a targetType,
        // the element type is inferred from the first item, falling back to string.
        var result = value.ToObjectValue();
        if (result is Table table) {
            // convert MoonSharp-specific table type into an array type
            result = OpcUaHelper.ConvertToSystemTypeArray(
                targetType ?? OpcUaHelper.GetArrayTypeFromFirstItem(table.Values, typeof(string)),
                table.Values.ToArray());
        }
        else if (result is DynValue[] arrayData) {
            // convert MoonSharp-specific array type into a system type
            result = OpcUaHelper.ConvertToSystemTypeArray(
                targetType ?? OpcUaHelper.GetArrayTypeFromFirstItem(arrayData, typeof(string)), 
                arrayData);
        }
        return result;
    }
    
    /// <summary>
    /// When the argument is a function, it is called with no arguments and the result is checked
    /// again by the same method. A function that returns a function is therefore called in turn,
    /// and one that returns nil fails as a bad argument.
    /// </summary>
    public static DynValue GetOrThrowIfBadArgument(this DynValue? value, int argNum, string funcName)
    {
        if (value == null || value.IsNilOrNan())
        {
            throw ScriptRuntimeException.BadArgument(argNum, funcName, "NIL or NaN not valid");
        }

        if (value.Type == DataType.Function || value.Type == DataType.ClrFunction)
        {
            // resolve the function and proceed with the return value
            return (value.Type == DataType.ClrFunction ? value.Callback.Invoke(null, new DynValue[0]) : value.Function.Call()).GetOrThrowIfBadArgument(argNum, funcName);
        }

        // Types outside _validArgumentDataTypes, such as Tuple, are rejected here.
        if (!_validArgumentDataTypes.Contains(value.Type))
        {
            throw ScriptRuntimeException.BadArgument(argNum, funcName, "type not valid");
        }

        return value;
    }

    /// <summary>
    /// Unlike ToObjectValue, tables are not converted. Userdata succeeds only when the wrapped CLR
    /// object's type is primitive, such as int or double; a wrapped string is not primitive and
    /// fails.
    /// </summary>
    public static bool TryConvertToPrimitiveValue(this DynValue? value, out object? result)
    {
        if (value != null && !value.IsNilOrNan())
        {
            switch (value.Type)
            {
                case DataType.String:
                    result = value.String;
                    return true;
                case DataType.Number:
                    result = value.Number;
                    return true;
                case DataType.Boolean:
                    result = value.Boolean;
                    return true;
                case DataType.UserData:
                    var userDataObject = value.UserData.Object;
                    if (userDataObject != null && userDataObject.GetType().GetTypeInfo().IsPrimitive)
                    {
                        result = userDataObject;
                        return true;
                    }
                    break;
            }
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Whitelist read by GetOrThrowIfBadArgument.
    /// </summary>
    private static readonly DataType[] _validArgumentDataTypes =
    {
        DataType.Void,
        DataType.Nil,
        DataType.Number,
        DataType.String,
        DataType.Boolean,
        DataType.ClrFunction,
        DataType.Function,
        DataType.UserData,
        DataType.Table
    };
}
