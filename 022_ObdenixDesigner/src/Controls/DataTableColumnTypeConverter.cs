/*
 * Turns a table and a column name into a small number that stands for the column's kind of data: 0
 * for text, 1 for number, 2 for true/false. The shared Instance lets bindings use the converter
 * without creating their own copy.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class DataTableColumnTypeConverter : IMultiValueConverter
    {
        public static DataTableColumnTypeConverter Instance = new DataTableColumnTypeConverter();

        public object Convert(object[] value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Expects the table first and the column name second, and returns null when the column
            // name or the whole values array is null.
            if (value?[1] == null)
            {
                return null;
            }

            // If the first value is not a DataTable, or the table has no column by that name, this
            // yields null.
            var column = (value[0] as DataTable)?.Columns[value[1].ToString()];
            if (column == null)
            {
                return null;
            }

            var type = column.DataType;
            // An int column is treated as a number, so it gives 1. Any type other than bool,
            // double or string is treated as text, so a DateTime column gives 0.
            if (column.DataType == typeof(int))
            {
                type = typeof(double);
            }
            else if (type != typeof(bool) && type != typeof(double) && type != typeof(string))
            {
                type = typeof(string);
            }

            if (type == typeof(string))
            {
                return 0;
            }
            else if (type == typeof(double))
            {
                return 1;
            }
            else if (type == typeof(bool))
            {
                return 2;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
