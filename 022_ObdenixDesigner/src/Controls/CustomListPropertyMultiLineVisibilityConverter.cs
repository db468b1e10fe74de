/*
 * Chooses a Visibility from two bound values, a property name and a custom list property
 * definition collection. A multi-line definition gets the Visibility named by the converter
 * parameter, and every other case gets its opposite, with Visible and non-Visible treated as the
 * two sides.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer.Controls
{
    public class CustomListPropertyMultiLineVisibilityConverter : IMultiValueConverter
    {
        public static readonly CustomListPropertyMultiLineVisibilityConverter Instance = new CustomListPropertyMultiLineVisibilityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or unparsable parameter falls back to Collapsed, so with no parameter
            // multi-line properties collapse and the rest show.
            var inverse = !Enum.TryParse(parameter as string, out Visibility visibility) ? Visibility.Collapsed : visibility;
            // Wrong value counts, empty names, other collection types and unknown names all take
            // the opposite branch at the end.
            if (values != null && values.Length == 2)
            {
                var propertyName = values[0]?.ToString();
                if (propertyName.IsNotNullOrEmpty())
                {
                    var propertyDef = values[1] as CustomListPropertyDefinitionCollection;
                    var def = propertyDef?[propertyName];
                    if (def != null 
                        && (def.MultiLine || (def.TypeDefinition as CustomListPropertyStringTypeDefinition)?.MultiLine == true))
                    {
                        return inverse;
                    }
                }
            }
            // Anything but Visible maps back to Visible: with parameter "Hidden", a multi-line
            // property gets Hidden and a single-line one Visible.
            return inverse == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
