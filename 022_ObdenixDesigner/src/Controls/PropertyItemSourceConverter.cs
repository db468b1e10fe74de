/*
 * Turns an object and a property name, passed as the converter parameter, into the values a
 * selection list for that property offers, taken from an ItemsSource attribute or from the
 * property's enum type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.Controls
{
    public class PropertyItemSourceConverter : IValueConverter
    {
        public static PropertyItemSourceConverter Instance = new PropertyItemSourceConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ItemCollection itemCollection = new ItemCollection();

            // A missing object or property name yields an empty collection rather than null.
            if (value == null || parameter == null)
            {
                return itemCollection;
            }

            PropertyInfo propInfo = value.GetType().GetProperties().FirstOrDefault(prop => prop.Name == (string)parameter);

            if (propInfo == null)
            {
                return itemCollection;
            }

            // An ItemsSource attribute wins over the enum checks. Its type is created through a
            // parameterless constructor, and if that instance is not an IItemsSource the result is
            // null.
            if (propInfo.GetCustomAttribute(typeof(ItemsSourceAttribute), false) is ItemsSourceAttribute isa)
            {
                return (Activator.CreateInstance(isa.Type) as IItemsSource)?.GetValues();
            }

            if (propInfo.PropertyType.IsEnum)
            {
                return Enum.GetValues(propInfo.PropertyType);
            }

            // Nullable enums list the underlying enum's values; a nullable int has a non-enum
            // underlying type and falls through to the empty collection.
            var baseType = Nullable.GetUnderlyingType(propInfo.PropertyType);
            if (baseType != null && baseType.IsEnum)
            {
                return Enum.GetValues(baseType);
            }

            return itemCollection;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
