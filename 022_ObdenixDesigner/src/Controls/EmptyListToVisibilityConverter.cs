/*
 * Counts the items in a list or dictionary, or the columns in a DataTable, and maps that count to
 * Visible or Collapsed. Collapsed frees the element's layout space. A numeric parameter works as
 * an upper bound for showing the element; otherwise only an empty count collapses it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(IList<object>), typeof(Visibility))]
    public class EmptyListToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // IList is tested first, so a type that is both a list and a dictionary is counted as
            // a list. Null and other types count as 0.
            int countElement = value switch
            {
                IList list => list.Count,
                DataTable table => table.Columns.Count,
                IDictionary dict => dict.Count,
                _ => 0
            };

            // With parameter "2", counts 0 to 2 give Visible and count 3 gives Collapsed.
            if (int.TryParse((string)parameter, out var lowerBound))
            {
                return countElement <= lowerBound ? Visibility.Visible : Visibility.Collapsed;
            }

            return countElement == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public static EmptyListToVisibilityConverter Instance = new();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
