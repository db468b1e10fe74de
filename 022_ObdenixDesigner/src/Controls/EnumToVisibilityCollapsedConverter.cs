/*
 * Hides an element when an enum value matches any name in a comma-separated parameter. The tokens
 * "debug" and "release" match the current build state instead of the enum value. A match gives
 * Collapsed; no match gives Visible.
 */
using Obdenix.Designer.Core.Versioning;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class EnumToVisibilityCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Visibility.Collapsed;
            }

            // Non-enum values are collapsed just like null input, so the rule applies only to enum
            // values.
            if (!(value is Enum))
            {
                return Visibility.Collapsed;
            }

            var check = value.ToString();
            var match = parameter.ToString();

            var anySucceeded = false;
            foreach (var matchingElement in match.Split(','))
            {
                // Enum names are compared case-sensitively after trimming each token. The debug
                // and release tokens are compared as written, ignoring case; "release" counts
                // whenever IsCurrentDebug is not true. For example, value Edit with parameter
                // "Edit, Preview" matches the first token.
                if (check == matchingElement.Trim()
                    || (CurrentVersion.IsCurrentDebug == true && matchingElement.Equals("debug", StringComparison.InvariantCultureIgnoreCase))
                    || (CurrentVersion.IsCurrentDebug != true && matchingElement.Equals("release", StringComparison.InvariantCultureIgnoreCase)))
                {
                    anySucceeded = true;
                    break;
                }
            }

            // The result is the reverse of a plain match test: a match collapses the element, and
            // no match shows it.
            return anySucceeded ? Visibility.Collapsed : Visibility.Visible;
        }

        public static EnumToVisibilityCollapsedConverter Instance = new();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
