/*
 * Returns false for a grid cell in row index 7 whose matching data column holds true, and true for
 * every other cell or when the input is not exactly two values.
 */
namespace Obdenix.Designer
{
    using Syncfusion.UI.Xaml.Grid;
    using System;
    using System.Data;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class UserManagerDialogFunctionRowConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.Length == 2)
            {
                // The grid's Tag holds the count of fixed columns; a missing or non-numeric Tag
                // leaves the count at 0.
                _ = int.TryParse((value[1] as SfDataGrid).Tag?.ToString() ?? "", out int numberOfFixedColumns);

                var gridCell = value[0] as GridCell;

                var columnBase = gridCell.ColumnBase;

                // Grid column indexes include the fixed columns, so the data column is offset by
                // their count: with Tag "2" and ColumnIndex 5, column 3 of the row is read, and if
                // it is true the cell yields false.
                if (columnBase.RowIndex == 7 && columnBase.ColumnIndex > numberOfFixedColumns
                    && (bool)((value[0] as GridCell).DataContext as DataRowView)[columnBase.ColumnIndex - numberOfFixedColumns])
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
