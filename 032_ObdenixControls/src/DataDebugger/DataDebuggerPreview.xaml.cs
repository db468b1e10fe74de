/*
 * Hosts two Syncfusion data grids, sizes their columns from sampled cell text after columns or
 * items change, and raises a plain event when its action icon is pressed. Width work is deferred:
 * a per-grid flag collapses the grid and queues one dispatcher callback at Loaded priority, and
 * that callback measures, sets widths and shows the grid again. The variables grid is watched
 * through an ItemsSource change handler that is added while the control is loaded and removed when
 * it unloads. Two converters format bool and floating-point cells, and a context-menu handler
 * copies the current cell to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Controls.DataDebugger;

/// <summary>
/// Interaction logic for DataDebuggerPreview.xaml
/// </summary>
public partial class DataDebuggerPreview : UserControl
{
    /// <summary>
    /// Each flag is true from when a width pass is queued until its callback runs; while it is
    /// true, further triggers for that grid queue nothing more.
    /// </summary>
    private bool _pendingWidthCalcDataElementGrid = false;
    private bool _pendingWidthCalcVariablesGrid = false;

    public event EventHandler ActionInvoked;

    /// <summary>
    /// Descriptor used to subscribe to ItemsSource value changes on the variables grid.
    /// </summary>
    private readonly DependencyPropertyDescriptor _itemsSourceDescriptor =
        DependencyPropertyDescriptor.FromProperty(SfDataGrid.ItemsSourceProperty, typeof(SfDataGrid));
    /// <summary>
    /// Tracks whether the handler is attached, so Hook and Unhook stay idempotent across repeated
    /// Loaded and Unloaded events.
    /// </summary>
    private bool _itemsSourceHooked = false;
    /// <summary>
    /// ItemsSource seen at the last unhook, compared on the next Loaded to detect a change made
    /// while no handler was attached.
    /// </summary>
    private object _itemsSourceAtUnhook;

    public DataDebuggerPreview()
    {
        InitializeComponent();

        // Hooked here so the first Loaded finds the handler already attached and schedules no
        // extra pass; later Loaded events re-add it after Unloaded removed it.
        HookVariablesGridItemsSource();
        Loaded += (_, __) =>
        {
            // Back in the tree after an unload: widths are recalculated if ItemsSource changed
            // while the handler was removed.
            if (!_itemsSourceHooked && VariablesGrid.ItemsSource != _itemsSourceAtUnhook)
                ScheduleVariablesGridWidthCalc();
            HookVariablesGridItemsSource();
        };
        // Removing the handler on unload releases the descriptor's reference to this control while
        // it is out of the tree.
        Unloaded += (_, __) => UnhookVariablesGridItemsSource();
    }

    private void HookVariablesGridItemsSource()
    {
        if (_itemsSourceHooked) return;
        _itemsSourceDescriptor.AddValueChanged(VariablesGrid, OnVariablesGridItemsSourceChanged);
        _itemsSourceHooked = true;
    }

    private void UnhookVariablesGridItemsSource()
    {
        if (!_itemsSourceHooked) return;
        _itemsSourceDescriptor.RemoveValueChanged(VariablesGrid, OnVariablesGridItemsSourceChanged);
        _itemsSourceHooked = false;
        _itemsSourceAtUnhook = VariablesGrid.ItemsSource;
    }

    private void OnVariablesGridItemsSourceChanged(object sender, EventArgs e)
    {
        ScheduleVariablesGridWidthCalc();
    }

    private void ActionIcon_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Subscribers learn only that the icon was pressed, with no element or button details.
        ActionInvoked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs once per generated column. The first call in a batch collapses the grid and queues one
    /// width pass at Loaded priority, which runs after the remaining columns are generated; later
    /// calls see the flag and skip scheduling. The rest changes how bool and floating-point columns
    /// display, and applies only when ItemsSource is a DataTable or DataView containing a column
    /// with that mapping name.
    /// </summary>
    private void DataElementGrid_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
    {
        if (!_pendingWidthCalcDataElementGrid)
        {
            _pendingWidthCalcDataElementGrid = true;
            var grid = (SfDataGrid)sender;
            grid.Visibility = Visibility.Collapsed;
            grid.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Cleared before measuring so a column change after this point can queue a new
                // pass.
                _pendingWidthCalcDataElementGrid = false;
                ApplyTextBasedColumnWidths(grid, 300);
                grid.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        var sfGrid = (SfDataGrid)sender;
        // A DataView is unwrapped to its table so the column's data type can be read.
        var dt = sfGrid.ItemsSource as DataTable ?? (sfGrid.ItemsSource as DataView)?.Table;
        if (dt == null || string.IsNullOrEmpty(e.Column?.MappingName)) return;
        if (!dt.Columns.Contains(e.Column.MappingName)) return;
        var dataColumn = dt.Columns[e.Column.MappingName];

        // Special handling for boolean columns
        if (dataColumn.DataType == typeof(bool))
        {
            var binding = new Binding(e.Column.MappingName)
            {
                Converter = (IValueConverter) FindResource("BoolToStringConverter"),
                Mode = BindingMode.OneWay,
                ConverterCulture = Thread.CurrentThread.CurrentCulture
            };
            // Bool columns are replaced by a text column showing the converter's True/False text,
            // keeping the generated mapping name and header.
            e.Column = new GridTextColumn
            {
                MappingName = e.Column.MappingName,
                HeaderText = e.Column.HeaderText,
                DisplayBinding = binding
            };
        }

        // Special handling for double columns: trim trailing zeros
        if (dataColumn.DataType == typeof(double) || dataColumn.DataType == typeof(decimal))
        {
            var binding = new Binding(e.Column.MappingName)
            {
                Converter = (IValueConverter) FindResource("DoubleTrimConverter"),
                Mode = BindingMode.OneWay,
                ConverterCulture = Thread.CurrentThread.CurrentCulture
            };
            // Only the display binding changes here; the generated column itself is kept. For a
            // double column, 2.50 shows as 2.5 and 4.0 as 4.
            e.Column.DisplayBinding = binding;
        }
    }

    /// <summary>
    /// Estimates each column's width from its header length and the longest text among evenly
    /// sampled rows, clamps it to 50–350 px, and applies it with resizing allowed. Nothing changes
    /// unless ItemsSource is a DataTable and there are columns. Columns listed by index in
    /// ignoreColumnIndexes keep their width. Example: header "Value" gives 28 + 5 × 10.1 = 78.5,
    /// and a longest sample of 20 characters gives 28 + 20 × 7 = 168, so the column gets 168.
    /// </summary>
    private static void ApplyTextBasedColumnWidths(SfDataGrid grid, int sampleRows = 300, IReadOnlyCollection<int> ignoreColumnIndexes = null)
    {
        if (grid.Columns == null || grid.Columns.Count == 0) return;
        DataTable table = grid.ItemsSource as DataTable;
        if (table == null) return;

        int rowCount = table.Rows.Count;
        int rowsToSample = Math.Min(sampleRows, rowCount);
        // Reading at most sampleRows rows keeps the cost bounded on large tables, while the
        // samples still reach both ends of the table.
        int[] rowIndexes = GetEvenSampleIndexes(rowCount, rowsToSample);

        double[] columnWidthValues = new double[grid.Columns.Count];
        HashSet<int> ignoreSet = ignoreColumnIndexes != null ? new HashSet<int>(ignoreColumnIndexes) : null;

        for (int c = 0; c < grid.Columns.Count; c++)
        {
            if (ignoreSet != null && ignoreSet.Contains(c))
            {
                // For ignored columns, keep the current (auto) width.
                columnWidthValues[c] = (grid.Columns[c].ActualWidth > 0) ? grid.Columns[c].ActualWidth : grid.Columns[c].Width;
                continue;
            }

            var column = grid.Columns[c];
            // A column without a matching table column gets only its header-based width, because
            // no cells are read for it.
            string cols = column.MappingName ?? "";
            int headerLen = (column.HeaderText ?? cols).Length;
            int maxTextLen = 0;

            // Determine the longest formatted string among sampled rows.
            if (!string.IsNullOrEmpty(cols) && table.Columns.Contains(cols))
            {
                foreach (int r in rowIndexes)
                {
                    object val = table.Rows[r][cols];
                    // Null and DBNull count as empty; other values are measured by their ToString
                    // text.
                    string display = val == null || val == DBNull.Value ? "" : val.ToString();
                    if (display.Length > maxTextLen) maxTextLen = display.Length;
                }
            }

            double widthHeader = 28 + headerLen * 10.1;  // 28 ≈ 7 (horizontal padding) + 16 (sort icon) + 5 safety
            double widthData = 28 + maxTextLen * 7; // estimation: ~7px per char + 28px horizontal buffer
            double width = Math.Max(widthHeader, widthData);
            width = Math.Max(50, Math.Min(350, width)); // limit width to 50px - 350px
            columnWidthValues[c] = width;
        }

        // Apply computed widths to non-ignored columns.
        for (int c = 0; c < grid.Columns.Count; c++)
        {
            if (ignoreSet != null && ignoreSet.Contains(c)) continue;
            // Sets the floor to the same 50 px used by the clamp above.
            grid.Columns[c].MinimumWidth = 50;   // Override Header Content length
            grid.Columns[c].Width = columnWidthValues[c];
            grid.Columns[c].AllowResizing = true;
        }
    }

    // Distribute sample indexes evenly across the range so samples cover the entire dataset,
    // including the end. The result always won't contain duplicates and always sorted.
    private static int[] GetEvenSampleIndexes(int total, int take)
    {
        // Empty input yields no samples, and asking for at least as many rows as exist returns
        // every index.
        if (take <= 0 || total <= 0)  return Array.Empty<int>();
        if (take >= total)  return Enumerable.Range(0, total).ToArray();

        // Use total-1 so the step spans from 0 to total-1 (covers the end)
        double step = (total - 1) / (double)(take - 1);

        // Example: total 10, take 4 gives step 9 / 3 = 3 and picks 0, 3, 6, 9; total 5, take 3
        // gives step 2 and picks 0, 2, 4.
        var picks = new int[take];
        for (int i = 0; i < take; i++)
        {
            picks[i] = (int)Math.Round(i * step);
        }

        return picks.Distinct().OrderBy(x => x).ToArray();
    }

    /// <summary>
    /// Copies the current cell of the grid the context menu was opened on. The row comes from the
    /// view's current record, and the grid's current column index is used directly as the position
    /// in that row's values. If any step yields nothing or the text is empty, the clipboard is
    /// cleared, so it never keeps unrelated earlier content after this command.
    /// </summary>
    private void CopyCellValue_Click(object sender, RoutedEventArgs e)
    {
        // Sender is the MenuItem; its parent ContextMenu's PlacementTarget is the element the menu
        // was opened on.
        var dataGrid = ((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as SfDataGrid;
        var currentCellManager = dataGrid?.SelectionController?.CurrentCellManager;
        var currentCell = currentCellManager?.CurrentCell;
        if (currentCell == null)
        {
            Clipboard.Clear();
            return;
        }
        // Attempt to get the underlying data row from the grid
        DataRowView rowView = (dataGrid.View.CurrentItem as Syncfusion.Data.RecordEntry)?.Data as DataRowView;
        if (rowView == null)
        {
            Clipboard.Clear();
            return;
        }
        int colIndex = currentCell.ColumnIndex;
        // Ensure the column index is valid
        if (colIndex < 0 || colIndex >= rowView.Row.ItemArray.Length)
        {
            Clipboard.Clear();
            return;
        }

        string cellText = rowView.Row.ItemArray[colIndex]?.ToString();
        if (!string.IsNullOrEmpty(cellText))
        {
            Clipboard.SetText(cellText);
        }
        else
        {
            Clipboard.Clear();
        }
    }

    /// <summary>
    /// Queues at most one width pass for the variables grid until that pass runs; the grid stays
    /// collapsed meanwhile, so columns at their old widths are not shown.
    /// </summary>
    private void ScheduleVariablesGridWidthCalc()
    {
        if (_pendingWidthCalcVariablesGrid)
            return;

        _pendingWidthCalcVariablesGrid = true;

        VariablesGrid.Visibility = Visibility.Collapsed;
        VariablesGrid.Dispatcher.BeginInvoke(new Action(() =>
        {
            _pendingWidthCalcVariablesGrid = false;
            // Column 0 is excluded and keeps its current width; the other columns are sized from
            // sampled text.
            ApplyTextBasedColumnWidths(VariablesGrid, 300, new[] { 0 });
            VariablesGrid.Visibility = Visibility.Visible;
        }), System.Windows.Threading.DispatcherPriority.Loaded);
    }
}

/// <summary>
/// Formats doubles for display in the binding culture: whole values get no decimals and others at
/// most two, so 3.14159 shows as 3.14 and 7.0 as 7. Any other value is returned as is.
/// </summary>
public class DoubleTrimConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double d)
        {
            return Math.Abs(d % 1) < double.Epsilon ? d.ToString("0", culture) : d.ToString("0.##", culture);
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var str = value?.ToString();
        // Text that does not parse as a double is handed back unchanged.
        return double.TryParse(str, out var result) ? (object)result : value;
    }
}

/// <summary>
/// Turns a bool into the text True or False; non-bool input, null included, shows as an empty
/// string.
/// </summary>
public class BoolToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b)
        {
            return b ? "True" : "False";
        }
        return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string s)
        {
            // Matching ignores case, so "true" and "TRUE" both give true.
            if (s.Equals("True", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("False", StringComparison.OrdinalIgnoreCase)) return false;
        }
        // Return DependencyProperty.UnsetValue so that binding keeps its current value
        return System.Windows.DependencyProperty.UnsetValue;
    }
}
