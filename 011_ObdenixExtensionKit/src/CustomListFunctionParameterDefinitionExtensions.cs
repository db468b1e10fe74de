/*
 * Maps a parameter definition's Type text to the .NET type that a value of that kind decodes to.
 */
using System;

namespace Obdenix.ExtensionKit;

public static class CustomListFunctionParameterDefinitionExtensions
{
    public static bool TryGetDotNetType(this CustomListFunctionParameterDefinition parameter, out Type type)
    {
        if (parameter != null && string.IsNullOrEmpty(parameter.Type) == false)
        {
            // Matching ignores case, so "double" and "DOUBLE" both give typeof(double).
            if (parameter.Type.Equals("String", StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(string);
                return true;
            }
            else if (parameter.Type.Equals("Double", StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(double);
                return true;
            }
            else if (parameter.Type.Equals("Boolean", StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(bool);
                return true;
            }
            else if (parameter.Type.Equals("Object", StringComparison.OrdinalIgnoreCase))
            {
                // "Object" and "Collection" map to the element types, not to System.Object or a
                // framework collection.
                type = typeof(CustomListObjectElement);
                return true;
            }
            else if (parameter.Type.Equals("Collection", StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(CustomListObjectElementCollection);
                return true;
            }
        }

        // A null parameter, an empty Type or any other text such as "Int32" gives false with a
        // null type.
        type = null;
        return false;
    }
}
