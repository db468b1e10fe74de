/*
 * Shows and edits the voltage-to-value mapping of one data port on an edge device, next to live
 * voltage and value readings for that port. Setting Connection moves the NewEdgeData subscription
 * to the new connection, and each event updates the view model's voltage text, value text and VCC
 * flag. The VCC checkbox writes its state back through that connection. Callers set Device and
 * PortSelection, then call LoadDataAsync, which fetches the mapping and keeps a clone as
 * OldMapping; SaveDataAsync writes the mapping only when HasChanges reports changes, then reloads.
 * Mapping rows can be added, deleted, re-sorted after a voltage edit, or pasted from tab-separated
 * clipboard text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels.Core.Edge;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdgeViewModels;
using Syncfusion.UI.Xaml.Grid;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Interaction logic for PortSettingsTabView.xaml.
    /// </summary>
    public partial class PortSettingsTabView : UserControl
    {
        #region Data

        /// <summary>
        /// Created in the constructor and used as the data context, so all state the grid and the
        /// readings bind to lives here.
        /// </summary>
        private PortSettingsTabViewViewModel _viewModel;

        #endregion

        #region Construction and Initializing

        /// <summary>
        /// The callback moves the data subscription whenever this property is set or cleared.
        /// </summary>
        public static readonly DependencyProperty ConnectionProperty = DependencyProperty.Register("Connection", typeof(ObdenixEdgeConnection), typeof(PortSettingsTabView),
            new PropertyMetadata(null, new PropertyChangedCallback(ConnectionPropertyChangedCallback)));

        public PortSettingsTabView()
        {
            InitializeComponent();

            // The view model goes on the root content element, not on the control itself.
            // InitializeComponent must run first, or Content is still null.
            _viewModel = new PortSettingsTabViewViewModel();
            (this.Content as FrameworkElement).DataContext = _viewModel;
        }
        public ObdenixEdgeConnection Connection
        {
            get { return (ObdenixEdgeConnection)GetValue(ConnectionProperty); }
            set { SetValue(ConnectionProperty, value); }
        }

        /// <summary>
        /// Must be set before LoadDataAsync, which passes it to the mapping query.
        /// </summary>
        internal ObdenixEdgeDevice Device { get; set; }
        /// <summary>
        /// Also cast to int and used as the index into the ADC data's PortData.
        /// </summary>
        public DataPort PortSelection { get; set; }

        /// <summary>
        /// Unsubscribing the old connection stops a replaced connection from still updating this
        /// view. A null old or new value skips that side.
        /// </summary>
        private static void ConnectionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PortSettingsTabView tabView)
            {
                if (e.OldValue is ObdenixEdgeConnection oldConnection)
                {
                    oldConnection.NewEdgeData -= tabView.OnNewEdgeDataReceived;
                }
                if (e.NewValue is ObdenixEdgeConnection newConnection)
                {
                    newConnection.NewEdgeData += tabView.OnNewEdgeDataReceived;
                }
            }
        }

        #endregion

        #region State Change Handling

        public bool HasChanges()
        {
            return _viewModel.HasChanges();
        }

        #endregion
        #region Load and Save Data

        internal async Task LoadDataAsync(CancellationToken ct)
        {
            // ConfigureAwait(true) resumes on the UI thread, because the following lines set bound
            // view model properties.
            _viewModel.Mapping = (await EdgeHelper.GetPortMappingAsync(Device, PortSelection, ct).ConfigureAwait(true));
            _viewModel.ReportRequiredDelta = _viewModel.Mapping.ReportRequiredDelta;
            _viewModel.ValueDecimals = _viewModel.Mapping.ValueDecimals;
            // The clone is a separate baseline for the edited Mapping. If Clone does not yield
            // this collection type, an empty collection is used.
            _viewModel.OldMapping = _viewModel.Mapping.Clone() as EdgePortMappingEntryCollectionInfo ?? new EdgePortMappingEntryCollectionInfo();
        }

        internal async Task<bool> SaveDataAsync(ObdenixEdgeDevice device, CancellationToken ct)
        {
            // With no changes, nothing is sent to the device and the save counts as successful.
            if (!HasChanges())
            {
                return true;
            }

            await EdgeHelper.SetPortMappingAsync(device, PortSelection, _viewModel.Mapping, ct).ConfigureAwait(true);

            // The edit flags are cleared before the reload. The reload then overwrites Mapping,
            // ReportRequiredDelta, ValueDecimals and OldMapping with what the device returns.
            _viewModel.ValueDecimalsEdit = false;
            _viewModel.ReportRequiredDeltaEdit = false;

            // Reload the data to get the updated mapping.
            await LoadDataAsync(ct).ConfigureAwait(true);
            // Every path that completes returns true; a failing write surfaces as an exception
            // from SetPortMappingAsync.
            return true;
        }
        #endregion
        #region Event Handlers

        private void OnNewEdgeDataReceived(object sender, NewEdgeDataEventArgs args)
        {
            this.TryRun(() =>
            {
                double? voltage = null;
                double? value = null;
                // Any other data type leaves both readings null, and they are shown as "n/a".
                if (args.Data is ObdenixEdgeAdcData data)
                {
                    // A null entry for this port gives null for both readings.
                    voltage = data.PortData[(int)PortSelection]?.Voltage;
                    value = data.PortData[(int)PortSelection]?.Value;
                }

                // VccEnabled is false only for a voltage of exactly -1, so null counts as enabled.
                // Example: 3.3 gives true and "3.3 V"; null gives true and "n/a V".
                _viewModel.VccEnabled = (voltage != -1);
                _viewModel.VoltageText = (voltage?.ToString() ?? "n/a") + " V";
                _viewModel.ValueText = (value?.ToString() ?? "n/a");
            });
        }

        private void OnPortEnabledClicked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Without a connection nothing is sent, and the checkbox keeps its new state.
                Connection?.SetPort(PortSelection, _viewModel.VccEnabled);
            });
        }

        /// <summary>
        /// Grid row indexes are one above mapping indexes, because row 0 is the header row (see the
        /// -1/+1 in OnMappingGridCurrentCellEndEdit). Row 1 is the first mapping entry, so this
        /// assumes the new empty entry sorts to the top. After the short delay, that row is
        /// selected and editing starts in its voltage cell.
        /// </summary>
        private async void OnAddMappingButtonClick(object sender, RoutedEventArgs args)
        {
            await ObdenixEdgeManageDialog.Current.TryRunAsync(async () =>
            {
                // New mapping will be sorted at the right place automatically.
                _viewModel.Mapping.AddSorted(new() { });
                // Tough to wait here until the new item is in the list. There's got to be a better way but that works for now.
                await Task.Delay(10).ConfigureAwait(true);
                MappingGrid.SelectRows(1, 1);
                MappingGrid.MoveCurrentCell(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(1, MappingGrid.Columns.IndexOf(VoltageColumn)), scrollInView: true);
                MappingGrid.SelectionController.CurrentCellManager.BeginEdit();
            }).ConfigureAwait(true);
        }

        private async void OnPasteMappingButtonClick(object sender, RoutedEventArgs args)
        {
            await ObdenixEdgeManageDialog.Current.TryRunAsync(async () =>
            {
                TryPasteMappingFromClipboard();
            }).ConfigureAwait(true);
        }
        private void OnDeleteMappingButtonClick(object sender, MouseButtonEventArgs args)
        {
            ObdenixEdgeManageDialog.Current.TryRun(() =>
            {
                // An entry that is not yet in Mapping, such as the grid's add-new row, gives index
                // -1.
                var mapping = (args.OriginalSource as FrameworkElement).DataContext as EdgePortMappingEntry;
                var selectedIndex = _viewModel.Mapping.IndexOf(mapping);
                if (selectedIndex == -1)
                {
                    // For that case, any open cell edit is ended first, then the pending new row
                    // is cancelled.
                    if (((IEditableCollectionView)MappingGrid.View).IsAddingNew)
                    {
                        if (MappingGrid.SelectionController.CurrentCellManager.CurrentCell.IsEditing)
                        {
                            MappingGrid.SelectionController.CurrentCellManager.EndEdit(true);
                        }
                        GridHelper.GetAddNewRowController(MappingGrid).CancelAddNew();
                    }
                }
                else
                {
                    _viewModel.Mapping.RemoveAt(selectedIndex);
                    // Selection moves to the previous row; deleting index 3 selects 2, and
                    // deleting index 0 keeps 0.
                    MappingGrid.SelectedIndex = Math.Max(0, selectedIndex - 1);

                    MappingGrid.Focus();
                }
            });
        }

        /// <summary>
        /// Exceptions here are swallowed by the empty catch.
        /// </summary>
        private async void OnMappingGridCurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
        {
            try
            {
                var colIndex = args.RowColumnIndex.ColumnIndex;
                var rowIndex = args.RowColumnIndex.RowIndex;
                if (colIndex == MappingGrid.Columns.IndexOf(VoltageColumn))
                {
                    var currentManager = MappingGrid.SelectionController.CurrentCellManager;
                    // The grid row is converted to a mapping index, re-sorted by SortItem, and
                    // converted back. Example: a voltage edit on grid row 2 (entry 1) that becomes
                    // the largest of four entries moves it to entry 3, so newRowIndex is 4.
                    var newRowIndex = _viewModel.Mapping.SortItem(rowIndex - 1) + 1;
                    if (newRowIndex != rowIndex)
                    {
                        // Wait for the new position to be calculeted.
                        await Task.Delay(10).ConfigureAwait(true);
                        // The grid selection follows the moved row only if the current cell is
                        // still on the edited row; then editing starts in the value cell. If there
                        // is no current cell (-1), the row is selected without starting an edit;
                        // otherwise nothing moves.
                        if (MappingGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex.RowIndex == rowIndex)
                        {
                            MappingGrid.SelectRows(newRowIndex, newRowIndex);
                            MappingGrid.MoveCurrentCell(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(newRowIndex, MappingGrid.Columns.IndexOf(ValueColumn)), true);
                            MappingGrid.SelectionController.CurrentCellManager.BeginEdit();
                        }
                        else if (MappingGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex.RowIndex == -1)
                        {
                            MappingGrid.SelectRows(newRowIndex, newRowIndex);
                            MappingGrid.MoveCurrentCell(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(newRowIndex, MappingGrid.Columns.IndexOf(ValueColumn)), true);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// The wheel scrolls the enclosing DataTabView's dialog scroll viewer by one line per
        /// event, found by walking the logical Parent chain. If no DataTabView is found, nothing
        /// scrolls. The event is not marked handled.
        /// </summary>
        private void OnMappingGridPreviewMouseWheel(object sender, MouseWheelEventArgs args)
        {
            ObdenixEdgeManageDialog.Current.TryRun(() =>
            {
                DataTabView dataTabView = null;
                FrameworkElement parent = this;
                while ((parent.Parent as FrameworkElement) != null)
                {
                    if ((parent.Parent as FrameworkElement) is DataTabView view)
                    {
                        dataTabView = view;
                        break;
                    }
                    parent = parent.Parent as FrameworkElement;
                }
                if (dataTabView != null)
                {
                    if (args.Delta > 0)
                    {
                        ScrollBar.LineUpCommand.Execute(null, dataTabView.DialogScrollViewer);
                    }
                    else
                    {
                        ScrollBar.LineDownCommand.Execute(null, dataTabView.DialogScrollViewer);
                    }
                }
            });
        }

        private void OnMappingGridKeyDown(object sender, KeyEventArgs args)
        {
            ObdenixEdgeManageDialog.Current.TryRun(() =>
            {
                var cellIndex = MappingGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
                if (args.Key == Key.Tab)
                {
                    // Tab moves one column to the right and starts editing. When the column index
                    // has already reached Columns.Count, the current column is kept.
                    var newColumnIndex = MappingGrid.Columns.Count <= cellIndex.ColumnIndex ? cellIndex.ColumnIndex : ++cellIndex.ColumnIndex;
                    MappingGrid.MoveCurrentCell(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(cellIndex.RowIndex, newColumnIndex), scrollInView: true);
                    MappingGrid.SelectionController.CurrentCellManager.BeginEdit();
                    // Marking it handled stops WPF's default Tab focus move out of the grid.
                    args.Handled = true;
                }
            });
        }

        private void OnPortSettingsKeyDown(object sender, KeyEventArgs args)
        {
            ObdenixEdgeManageDialog.Current.TryRun(() =>
            {
                // Only Ctrl alone matches; Ctrl+Shift+V is ignored.
                if (args.KeyboardDevice.Modifiers == ModifierKeys.Control && args.Key == Key.V)
                {
                    TryPasteMappingFromClipboard();
                    args.Handled = true;
                }
            });
        }

        private void TryPasteMappingFromClipboard()
        {
            // A failure with no message gets a generic error text. Any other non-empty message is
            // shown, including the soft-error report after a successful paste.
            if (!TryPasteMappingFromClipboard(out string message) && string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowError(ObdenixEdgeManageDialog.Current, ResourcesHelper.GetValue("Edge_PortSettingsTabView_CouldNotPasteVariablesFromClipboard_ErrorUnknown"));
            }
            else if (!string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowError(ObdenixEdgeManageDialog.Current, message);
            }
            // else the paste was a success, but soft errors occured, display the message but that's it.
        }

        /// <summary>
        /// Parses clipboard text as rows of two tab-separated cells, voltage and value, where the
        /// first row may be a header. It returns true when at least one entry was added, and
        /// message is empty only when no row was skipped.
        /// </summary>
        private bool TryPasteMappingFromClipboard(out string message)
        {
            bool softErrors = false;
            if (Clipboard.ContainsText())
            {
                // otherIndex is the voltage column and defaultIndex the value column. By default
                // voltage comes first.
                var otherIndex = 0;
                var defaultIndex = 1;
                var voltageInfoParts = new[] { "voltage", "spannung", "v" };
                // Starts the issue report; each skipped row appends a 1-based notice below it.
                message = ResourcesHelper.GetValue("Edge_PortSettingsTabView_EncounteredIssues_");
                try
                {
                    string text = Clipboard.GetText();
                    var rows = text.Replace("\r", "").Split('\n');
                    var globalLocale = MainWindow.Current?.ViewModel?.SelectedLanguage?.NumberFormat;
                    var numberDecimalSeparator = globalLocale?.NumberDecimalSeparator;
                    // The separator is put into a regex character class, so "." is escaped.
                    // Without a language separator, invariant number parsing is used.
                    if (string.IsNullOrEmpty(numberDecimalSeparator) || numberDecimalSeparator.Equals(".")) //Regex has a special meaning for "."
                    {
                        numberDecimalSeparator = @"\.";
                        globalLocale = CultureInfo.InvariantCulture.NumberFormat;
                    }
                    // Removes every character except digits and the decimal separator. Example:
                    // "3.5 V" becomes "3.5".
                    var notAllowedCharInValue = @"[^\d" + numberDecimalSeparator + "]*";
                    var rowIndex = -1;
                    var result = new EdgePortMappingEntryCollectionInfo();
                    foreach (var row in rows)
                    {
                        rowIndex++;
                        // We need this so we know that we need to catch empty cells
                        var cells = row.TrimStart('\t').Split('\t');

                        // Blank lines, including the one left by a trailing newline, are skipped
                        // without a notice.
                        if (string.IsNullOrEmpty(row))
                        {
                            continue;
                        }

                        // If there's a first cell, it could be the 'unit' cell so we can define which unit is at which column
                        else if (rowIndex != 0 && cells.Length != 2)
                        {
                            softErrors = true;
                            message += "\r\n\r\n: " + ResourcesHelper.GetValue("Edge_PortSettingsTabView_SkippedRow_0_TwoValuesPerRow", (rowIndex + 1));
                        }
                        else
                        {
                            if (rowIndex == 0 && cells.Length >= 2)
                            {
                                // A header whose second cell is "voltage", "spannung" or "v", or
                                // contains a V, swaps the columns. Example: "Value\tVoltage" puts
                                // voltage in column 1. A numeric first row like "1.2\t3.4" is
                                // treated as data.
                                if (voltageInfoParts.Contains(cells[1].ToLower()) || cells[1].ToUpperInvariant().Contains("V"))
                                {
                                    otherIndex = 1;
                                    defaultIndex = 0;
                                }
                            }

                            string valueString;

                            // Check if the value is double, surround by try catch because it could lead to critical state in other way
                            if (!double.TryParse(Regex.Replace(cells[otherIndex], notAllowedCharInValue, ""), NumberStyles.Number, globalLocale, out var voltage))
                            {
                                // Parse failures in the first row are not reported, because it is
                                // usually a header.
                                if (rowIndex != 0)
                                {
                                    softErrors = true;
                                    message += "\r\n\r\n: " + ResourcesHelper.GetValue("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseVoltage", (rowIndex + 1));
                                }
                            }
                            else
                            {

                                valueString = Regex.Replace(cells[defaultIndex], notAllowedCharInValue, "");
                                if (!double.TryParse(valueString, NumberStyles.Number, globalLocale, out var value))
                                {
                                    if (rowIndex != 0)
                                    {
                                        softErrors = true;
                                        message += "\r\n\r\n: " + ResourcesHelper.GetValue("Edge_PortSettingsTabView_SkippedRow_0_CouldNotParseValue", (rowIndex + 1));
                                    }
                                }
                                else
                                {
                                    // Entries are collected here and added to Mapping only after
                                    // every row has parsed without an exception.
                                    result.Add(new EdgePortMappingEntry
                                    {
                                        Voltage = voltage,
                                        Value = value,
                                    });
                                }
                            }
                        }
                    }

                    if (!result.Any())
                    {
                        // The skipped-row report is replaced by a single message saying nothing
                        // usable was found.
                        message = ResourcesHelper.GetValue("_General_CouldNotInsert_ClipboardDidNotContainUsefulData_");
                        return false;
                    }
                    else
                    {
                        // Pasted entries are added to the existing ones, then the whole mapping is
                        // sorted.
                        _viewModel.Mapping.AddRange(result);
                        _viewModel.Mapping.Sort();

                        if (!softErrors)
                        {
                            message = string.Empty;
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception discards the parsed rows, and its text is added to the
                    // message.
                    message = ResourcesHelper.GetValue("_General_CouldNotPasteData_") + "\r\n" + ex.Message;
                    return false;
                } // Catch exception
            }
            else
            {
                message = ResourcesHelper.GetValue("_General_ClipboardEmpty_");
                return false;
            }
        }


        #endregion
    }
}
