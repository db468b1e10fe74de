/*
 * Produces a bool from two bound values, a property name and a custom list property definition
 * collection. It returns the converter parameter when the named definition is multi-line and its
 * negation otherwise, so the parameter picks which case reads as true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer.Controls
{
    public class CustomListPropertyMultiLineConverter : IMultiValueConverter
    {
        public static readonly CustomListPropertyMultiLineConverter Instance = new CustomListPropertyMultiLineConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result;
            // The parameter may be a boxed bool or a string; a string counts as true only when
            // bool.TryParse reads it as true, so null, "yes" or "False" all give false.
            var success = parameter is bool ? (bool)parameter : bool.TryParse(parameter as string, out result) && result;
            // A value count other than two, an empty name, another collection type or an unknown
            // name all fall through to the negated parameter.
            if (values != null && values.Length == 2)
            {
                var propertyName = values[0]?.ToString();
                if (propertyName.IsNotNullOrEmpty())
                {
                    var propertyDef = values[1] as CustomListPropertyDefinitionCollection;
                    var def = propertyDef?[propertyName];
                    // Multi-line holds if the definition's own flag is set or its type definition
                    // is a string type whose flag is set.
                    if (def != null
                        && (def.MultiLine || (def.TypeDefinition as CustomListPropertyStringTypeDefinition)?.MultiLine == true))
                    {
                        return success;
                    }
                }
            }
            return !success;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
