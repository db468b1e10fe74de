/*
 * Maps how many items a list holds, or how many columns a DataTable has, to Visible or Hidden.
 * Hidden keeps the element's layout space. A numeric parameter turns the rule into a threshold, so
 * the element shows only while the count is at or below that number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(IList<object>), typeof(Visibility))]
    public class EmptyListToHiddenConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int countElement = 0;

            if (value is IList realValue)
            {
                countElement = realValue.Count;
            }

            // A DataTable does not implement IList, so at most one of these two checks sets the
            // count. Any other value, null included, leaves the count at 0.
            if (value is DataTable dataTable)
            {
                countElement = dataTable.Columns.Count;
            }

            // With parameter "1", counts 0 and 1 give Visible and count 2 gives Hidden. A null or
            // non-numeric parameter fails the parse and uses the empty check below.
            if (int.TryParse((string)parameter, out var lowerBound))
            {
                if (countElement <= lowerBound)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }

            // Without a threshold, an empty or unsupported value is hidden and anything with at
            // least one item is shown.
            if (countElement == 0)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public static EmptyListToHiddenConverter Instance = new();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
