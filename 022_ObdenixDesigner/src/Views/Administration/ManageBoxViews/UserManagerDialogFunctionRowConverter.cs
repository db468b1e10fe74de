/*
 * Decides whether a function cell in a users grid is enabled, from a two-value binding: the cell
 * and its grid. Only cells in grid row index 7 that lie right of the fixed columns can return
 * false. For these, the grid column is mapped to a data column by subtracting the fixed-column
 * count. The result is false when that data value is true or the offset is outside the row. Every
 * other case returns true.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Data;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public class UserManagerDialogFunctionRowConverter : IMultiValueConverter
    {
        /// <summary>
        /// DataTable ColumnIndex starts @0 and Grid's starts @1
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.Count() == 2)
            {
                // If the grid's Tag is missing or not a number, TryParse leaves fixedColsNum at 0,
                // so no columns are treated as fixed.
                int.TryParse((value[1] as SfDataGrid).Tag?.ToString() ?? "", out var fixedColsNum);
                GridCell currentCell = value[0] as GridCell;
                if (currentCell.ColumnBase.RowIndex == 7
                    && currentCell.ColumnBase.ColumnIndex > fixedColsNum)
                {
                    // if any checked -> return false
                    var row = (value[0] as GridCell).DataContext as DataRowView;

                    // For example, with 2 fixed columns, grid column 5 reads data column 3. Any
                    // offset at or past the row's item count returns false.
                    if (currentCell.ColumnBase.ColumnIndex - fixedColsNum >= row.Row.ItemArray.Length)
                    {
                        return false;
                    }

                    // The value at the mapped column is unboxed as bool, and true disables the
                    // cell.
                    var isUserAdmin = (bool)row[currentCell.ColumnBase.ColumnIndex - fixedColsNum];
                    if (isUserAdmin)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
