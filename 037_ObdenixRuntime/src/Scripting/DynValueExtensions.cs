using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Conversions between Lua values and the runtime's data elements: which descriptor exposes an
    /// element to scripts, and which user data wraps it.
    /// </summary>
    public static class DynValueExtensions
    {
        /// <summary>Element type to the descriptor type that exposes it, found once in this assembly.</summary>
        private static readonly Lazy<Dictionary<Type, Type>> _descriptorTypes = new(() =>
            typeof(DynValueExtensions).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(HardwiredMemberDescriptor).IsAssignableFrom(t))
                .Select(t => (Descriptor: t, Element: GetComplexElementType(t)))
                .Where(p => p.Element != null)
                .GroupBy(p => p.Element)
                .ToDictionary(g => g.Key, g => g.First().Descriptor));

        private static Type GetComplexElementType(Type descriptorType)
        {
            for (var t = descriptorType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ComplexElementDescriptor<,>))
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return null;
        }

        private static Type GetUserDataType(Type descriptorType)
        {
            for (var t = descriptorType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ComplexElementDescriptor<,>))
                {
                    return t.GetGenericArguments()[1];
                }
            }
            return null;
        }

        /// <summary>The descriptor of the most derived element type that has one; null for none.</summary>
        private static Type FindDescriptorType(DataElement element)
        {
            for (var t = element.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (_descriptorTypes.Value.TryGetValue(t, out var descriptorType))
                {
                    return descriptorType;
                }
            }
            return null;
        }

        /// <summary>
        /// The descriptor that exposes the element under the name. The host's hooks
        /// (<see cref="RuntimeApplication.ToMemberDescriptorFunc"/>, for lists
        /// <see cref="RuntimeApplication.ToListMemberDescriptorFunc"/>) are asked first for their own
        /// element types; otherwise strings, numbers and booleans are primitive values and other
        /// elements use their own descriptor. Null for elements no descriptor covers.
        /// </summary>
        public static IMemberDescriptor ToMemberDescriptor(this DataElement element, string name, bool isReadOnly = false)
        {
            var hosted = RuntimeApplication.Current.ToMemberDescriptorFunc?.Invoke(element, name, isReadOnly)
                         ?? (element is ListElement ? RuntimeApplication.Current.ToListMemberDescriptorFunc?.Invoke(element, name) : null);
            if (hosted != null)
            {
                return hosted;
            }

            switch (element)
            {
                case ObdenixBooleanElement or ObdenixNumberElement or ObdenixStringElement:
                    break;
                case StringElement:
                    return new PrimitiveElementDescriptor<string>(name, isReadOnly);
                case NumberElement:
                    return new PrimitiveElementDescriptor<double>(name, isReadOnly);
                case BooleanElement:
                    return new PrimitiveElementDescriptor<bool>(name, isReadOnly);
            }

            var descriptorType = FindDescriptorType(element);
            if (descriptorType == null)
            {
                return null;
            }

            return descriptorType.GetConstructor(new[] { typeof(string), typeof(bool) }) != null
                ? (IMemberDescriptor)Activator.CreateInstance(descriptorType, name, isReadOnly)
                : (IMemberDescriptor)Activator.CreateInstance(descriptorType, name);
        }

        /// <summary>
        /// The descriptor for a value a script assigns to a new name: strings, numbers and booleans
        /// become primitive elements, tables objects, and list or object user data keep their kind.
        /// Null for any other value.
        /// </summary>
        public static IMemberDescriptor ToMemberDescriptor(this DynValue value, string name)
        {
            return value.Type switch
            {
                DataType.String => new PrimitiveElementDescriptor<string>(name),
                DataType.Number => new PrimitiveElementDescriptor<double>(name),
                DataType.Boolean => new PrimitiveElementDescriptor<bool>(name),
                DataType.UserData when value.UserData.Object is DynamicUserData userData and not MainUserData
                                       && userData.Value is DataElement element => element switch
                {
                    ListElement => new ListElementDescriptor(name),
                    ObjectElement => new ObjectElementDescriptor(name),
                    _ => null
                },
                DataType.Table => new ObjectElementDescriptor(name),
                _ => null
            };
        }

        /// <summary>
        /// The Lua value of an element: the host's hooks are asked first for their own element
        /// types; otherwise primitive elements give their value and others the user data that
        /// wraps them, with the given parent.
        /// </summary>
        public static DynValue ToDynValue(this DataElement element, object parent = null)
        {
            if (element == null)
            {
                return DynValue.Nil;
            }

            var hosted = RuntimeApplication.Current.ToDynValueFunc?.Invoke(element, parent as IListElementUserData);
            if (hosted != null)
            {
                return hosted;
            }

            if (element is ListElement && RuntimeApplication.Current.ToListUserDataFunc?.Invoke(element) is { } listUserData)
            {
                return UserData.Create(listUserData);
            }

            var descriptorType = element is StringElement or NumberElement or BooleanElement && element is not (ObdenixBooleanElement or ObdenixNumberElement or ObdenixStringElement)
                ? null
                : FindDescriptorType(element);
            if (descriptorType == null)
            {
                return element.Value.ToDynValue();
            }

            var userData = (DynamicUserData)Activator.CreateInstance(GetUserDataType(descriptorType), element);
            userData.Parent = parent as DynamicUserData;
            return UserData.Create(userData);
        }

        public static DynValue ToDynValue(this object value) => value switch
        {
            null => DynValue.Nil,
            DynValue dynValue => dynValue,
            DataElement element => element.ToDynValue(),
            _ => DynValue.FromObject(null, value)
        };

        /// <summary>
        /// Builds a flat object from a table: only string keys with string, number or boolean
        /// values are kept, and the first of two equal names wins.
        /// </summary>
        public static ObjectElement ToObjectElement(this DynValue value)
        {
            if (value.GetOrThrowIfNull(nameof(value)).Type != DataType.Table)
            {
                throw new ScriptRuntimeException("Value must of type Table.");
            }

            var element = new ObjectElement { Name = string.Empty };
            foreach (var pair in value.Table.Pairs)
            {
                if (pair.Key.Type == DataType.String && pair.Value.TryConvertToPrimitiveValue(out var primitive) && pair.Value.Type != DataType.UserData)
                {
                    element.AddOrIgnore(DataElement.Create(pair.Key.String, primitive));
                }
            }
            return element;
        }

        /// <summary>The CLR value of a Lua value; nil and NaN give null.</summary>
        public static object ToObjectValue(this DynValue value)
        {
            if (value == null || value.IsNilOrNan())
            {
                return null;
            }

            return value.Type switch
            {
                DataType.String => value.String,
                DataType.Number => value.Number,
                DataType.Boolean => value.Boolean,
                DataType.UserData => value.UserData.Object,
                DataType.Table => value.Table,
                DataType.Tuple => value.Tuple,
                _ => null
            };
        }

        /// <summary>
        /// As <see cref="ToObjectValue(DynValue)"/>, with tables and tuples turned into arrays of
        /// the target type (or of the first item's type, else string).
        /// </summary>
        public static object ToObjectValue(this DynValue value, Type targetType)
        {
            var result = value.ToObjectValue();
            if (result is Table table)
            {
                result = OpcUaHelper.ConvertToSystemTypeArray(targetType ?? OpcUaHelper.GetArrayTypeFromFirstItem(table.Values, typeof(string)), table.Values.ToArray());
            }
            else if (result is DynValue[] array)
            {
                result = OpcUaHelper.ConvertToSystemTypeArray(targetType ?? OpcUaHelper.GetArrayTypeFromFirstItem(array, typeof(string)), array);
            }
            return result;
        }

        /// <summary>The value types a script may hand to a function; threads, tuples and requests are not.</summary>
        private static readonly DataType[] _validArgumentDataTypes =
        {
            DataType.Void, DataType.Nil, DataType.Number, DataType.String, DataType.Boolean,
            DataType.ClrFunction, DataType.Function, DataType.UserData, DataType.Table
        };

        /// <summary>
        /// Rejects nil, NaN and values of a type scripts may not hand on; a function is called and
        /// its result checked instead.
        /// </summary>
        public static DynValue GetOrThrowIfBadArgument(this DynValue value, int argNum, string funcName)
        {
            if (value == null || value.IsNilOrNan())
            {
                throw ScriptRuntimeException.BadArgument(argNum, funcName, "NIL or NaN not valid");
            }

            if (value.Type == DataType.Function || value.Type == DataType.ClrFunction)
            {
                return (value.Type == DataType.ClrFunction ? value.Callback.Invoke(null, new DynValue[0]) : value.Function.Call()).GetOrThrowIfBadArgument(argNum, funcName);
            }

            if (!_validArgumentDataTypes.Contains(value.Type))
            {
                throw ScriptRuntimeException.BadArgument(argNum, funcName, "type not valid");
            }

            return value;
        }

        /// <summary>Strings, numbers, booleans and primitive CLR values in user data.</summary>
        public static bool TryConvertToPrimitiveValue(this DynValue value, out object result)
        {
            result = null;
            if (value == null || value.IsNilOrNan())
            {
                return false;
            }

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
                case DataType.UserData when value.UserData.Object?.GetType().GetTypeInfo().IsPrimitive == true:
                    result = value.UserData.Object;
                    return true;
                default:
                    return false;
            }
        }
    }
}
