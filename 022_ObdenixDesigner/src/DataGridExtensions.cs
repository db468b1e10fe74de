using System.Windows.Controls;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for WPF's <see cref="DataGrid"/> class.
    /// </summary>
    internal static class DataGridExtensions
    {
        /// <summary>
        /// Makes the provided row the one selected and scrolls to show it.
        /// </summary>
        /// <param name="value">The grid to modify.</param>
        /// <param name="index">The index of the row to select.</param>
        public static void SelectRow(this DataGrid value, int index)
        {
            // An out-of-range index or a null grid does nothing, with no exception and no
            // selection change.
            if (value != null && index >= 0 && index < value.Items.Count)
            {
                //-- Makes the row selected
                value.SelectedIndex = index;

                //-- Scroll it into view and focus it. This will not work when a new row is currently added.
                //-- It has to be processed BEFORE this call sequence.
                var row = value.GetRow(index);
                // The row can still be null after scrolling, and then selection is set but nothing
                // gets focus.
                if (row != null)
                {
                    //-- Displays the cell where the caret is.
                    var cell = value.GetCell(row, 0);
                    if (cell != null)
                    {
                        // Focus goes to the first column's cell, so a grid with no columns only
                        // gets the selection.
                        cell.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data grid row at the specified index. If the row is not visible, then it scrolls into view.
        /// </summary>
        /// <param name="value">The data grid to modify.</param>
        /// <param name="index">The index of the row to find.</param>
        public static DataGridRow GetRow(this DataGrid value, int index)
        {
            if (value != null && index >= 0 && index < value.Items.Count)
            {
                // ContainerFromIndex returns null for rows whose containers were not generated
                // because of virtualization.
                var row = (DataGridRow)value.ItemContainerGenerator.ContainerFromIndex(index);
                if (row == null)
                {
                    // May be virtualized or on another page, bring it into view and try again
                    value.UpdateLayout();
                    // Layout is updated before scrolling so the generator reflects the current
                    // items, and the retry can still return null.
                    value.ScrollIntoView(value.Items[index]);

                    row = (DataGridRow)value.ItemContainerGenerator.ContainerFromIndex(index);
                }
                return row;
            }
            return null;
        }

        /// <summary>
        /// Gets the cell in the given row at the specified index. If the cell is not visible,  then it scrolls into view.
        /// </summary>
        /// <param name="value">The data grid to modify.</param>
        /// <param name="row">The data grid row to find the cell to.</param>
        /// <param name="column">The column index to find the row from.</param>
        public static DataGridCell GetCell(this DataGrid value, DataGridRow row, int column)
        {
            if (value != null && row != null && column >= 0 && column < value.Columns.Count)
            {
                // The presenter may not exist until the row's template has been applied.
                var presenter = row.GetChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>();
                if (presenter == null)
                {
                    // Applying the template builds the visual tree so the second search can find
                    // the presenter.
                    row.ApplyTemplate();
                    presenter = row.GetChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>();
                }
                if (presenter != null)
                {
                    //-- try to get the cell but it may possibly be virtualized
                    var cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        //-- it's virtualized, bring it into view and try again.
                        value.ScrollIntoView(row, value.Columns[column]);
                        // The cell can still be null after scrolling, and callers must check for
                        // it.
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }

    }
}
