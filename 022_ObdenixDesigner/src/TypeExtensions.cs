using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer;

internal static class TypeExtensions
{
    /// <summary>
    /// Only these exact types count as numeric, so nullable numerics, char and enums are excluded.
    /// </summary>
    private static readonly Type[] _numericTypes = [typeof(double), typeof(int), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(decimal)];

    /// <summary>
    /// Returns the generic arguments of the first base class whose simple name equals baseType's
    /// name. The check runs only when baseType itself is not generic. A generic baseType, or no
    /// match, gives an empty sequence. Interfaces are not searched.
    /// </summary>
    public static IEnumerable<Type> GetGenericTypesOfBaseType(this Type type, Type baseType)
    {
        if (type != null && baseType != null)
        {
            if (!baseType.IsGenericType)
            {
                var types = GetBaseTypes(type);

                foreach (var resolved in types)
                {
                    // Can't use full types here, because they may have a different assembly path
                    if (resolved.Name == baseType.Name)
                    {
                        return resolved.GetGenericArguments();
                    }
                }
            }
        }
        return [];
    }

    /// <summary>
    /// The type itself is excluded, and so is object. An interface or object gives nothing.
    /// </summary>
    public static IEnumerable<Type> GetBaseTypes(this Type type)
    {
        var currentType = type.BaseType;

        while (currentType != null && currentType != typeof(object))
        {
            yield return currentType;

            currentType = currentType.BaseType;
        }
    }

    /// <summary>
    /// A type is not considered to inherit from itself. Generic types are compared by their
    /// definitions, so List&lt;int&gt; counts as implementing IList&lt;&gt;, and also
    /// IList&lt;string&gt;, because constructed bases are reduced to their definitions too.
    /// </summary>
    public static bool InheritsOrImplements(this Type type, Type baseType)
    {
        if (type == null || baseType == null || type == baseType)
        {
            return false;
        }

        // A constructed base type such as IList<int> is left unchanged and then can never equal a
        // reduced type, so pass an open definition to match generics.
        baseType = baseType.ResolveGenericTypeDefinition();

        var currentType = type.IsGenericType ? type.GetGenericTypeDefinition() : type;

        while (currentType != typeof(object))
        {
            if (baseType == currentType || currentType.HasAnyInterfaces(baseType))
            {
                return true;
            }

            // Each generic base is reduced to its definition before the next comparison.
            currentType = currentType.BaseType != null && currentType.BaseType.IsGenericType ? currentType.BaseType.GetGenericTypeDefinition() : currentType.BaseType;

            if (currentType == null)
            {
                return false;
            }
        }
        return false;
    }

    public static bool IsNumericType(this Type value)
    {
        return value == null ? false : _numericTypes.Contains(value);
    }

    /// <summary>
    /// An icon for a custom list element comes from its extension first, and is marked with a "#:"
    /// prefix. Any exception there, such as a missing map key, falls through to the type's
    /// DisplayIconAttribute.
    /// </summary>
    public static string GetDisplayIcon(this Type value, DataElementInfo element = null)
    {
        // Check if we're a data element and if we're defined by a custom data element, which has its own icon
        try
        {
            if (element is CustomListElementInfo customListElement)
            {
                var extension = MainWindow.Current.ExtensionManager?.GetExtension(customListElement.ExtensionID);

                var iconString = extension?.CustomListIconStringMap[customListElement.CustomListID];

                if (!string.IsNullOrWhiteSpace(iconString))
                {
                    return $"#:{iconString}";
                }
            }
        }
        catch (Exception)
        {
            // Ignore extension issues here
        }

        var icon = value?.GetCustomAttributes(typeof(DisplayIconAttribute), true)?.Cast<DisplayIconAttribute>()?.FirstOrDefault();

        if (icon != null)
        {
            if (!string.IsNullOrWhiteSpace(icon.Path))
            {
                return icon.Path;
            }
            else
            {
                // An attribute without a fixed Path picks its icon from the element.
                return icon.GetPathBasedOnElement(element);
            }
        }
        return null;
    }

    /// <summary>
    /// Anything that is neither bool nor numeric, null included, maps to String.
    /// </summary>
    public static DataElementInfoTypes ToObdenixType(this Type type)
    {
        if (type == typeof(bool))
        {
            return DataElementInfoTypes.Boolean;
        }
        else if (type.IsNumericType())
        {
            return DataElementInfoTypes.Number;
        }
        else
        {
            return DataElementInfoTypes.String;
        }
    }

    /// <summary>
    /// Returns the .NET <see cref="System.Type"/> that corresponds to the given application
    /// <see cref="DataElementInfoTypes"/> value. String, Boolean and Number are mapped to
    /// .NET types; any other value falls back to typeof(string).
    /// </summary>
    /// <param name="type">The <see cref="DataElementInfoTypes"/> value to convert.</param>
    /// <returns>The corresponding .NET type for the provided designer type.</returns>
    public static Type FromObdenixType(this DataElementInfoTypes type)
    {
        return type switch
        {
            DataElementInfoTypes.Boolean => typeof(bool),
            DataElementInfoTypes.String => typeof(string),
            DataElementInfoTypes.Number => typeof(double),
            _ => typeof(string),
        };
    }
    /// <summary>
    /// Types that are not string, bool or numeric map to Void.
    /// </summary>
    public static ReturnType ToReturnType(this Type type)
    {
        if (type == typeof(string))
        {
            return ReturnType.String;
        }
        else if (type == typeof(bool))
        {
            return ReturnType.Boolean;
        }
        else if (type.IsNumericType())
        {
            return ReturnType.Number;
        }
        else
        {
            return ReturnType.Void;
        }
    }

    private static bool HasAnyInterfaces(this Type type, Type baseType)
    {
        return type.GetInterfaces().Any(i => (i.IsGenericType ? i.GetGenericTypeDefinition() : i) == baseType);
    }

    /// <summary>
    /// Only open generic definitions are left as they are, and constructed generic types are
    /// returned unchanged, so in practice this returns its input.
    /// </summary>
    private static Type ResolveGenericTypeDefinition(this Type type)
    {
        var original = true;

        if (type.IsGenericType && type.GetGenericTypeDefinition() != type)
        {
            original = false;
        }

        if (type.IsGenericType && original)
        {
            type = type.GetGenericTypeDefinition();
        }

        return type;
    }

    /// <summary>
    /// Returns the default value for the given CLR type.
    /// For value types (numeric types, booleans, etc.), this is equivalent to Activator.CreateInstance.
    /// For reference types, it simply returns null.
    /// </summary>
    public static object GetDefaultValue(this Type type)
    {
        if (type.IsValueType)
        {
            return Activator.CreateInstance(type);
        }

        return null;
    }

    /// <summary>
    /// Returns application-specific default values for primitive types.
    /// Boolean defaults to false, double defaults to 0.0, and string defaults to an empty string.
    /// For all other types, falls back to the standard CLR default value.
    /// </summary>
    public static object GetObdenixDefaultValue(this Type type)
    {
        // Special values, since the default() construct of the pb script won't work for Double.To or Boolean.From
        if (type == typeof(bool)) return false;
        // Only the exact double type gets 0.0. Other numeric types go through the CLR default
        // below.
        if (type == typeof(double)) return 0.0;
        if (type == typeof(string)) return string.Empty;

        // fallback
        return type.GetDefaultValue();
    }
}
