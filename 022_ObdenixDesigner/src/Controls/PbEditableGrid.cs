using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ValidationResult = System.Windows.Controls.ValidationResult;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json.Linq;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A grid for editing a <see cref="DataTable"/>. Columns are generated dynamically,
    /// rows can be added, removed and moved by drag and drop, and columns can be reordered.
    /// </summary>
    internal class PbEditableGrid : TemplateControl
    {
        public PbEditableGrid()
        {
            DefaultStyleKey = typeof(PbEditableGrid);

            // so the control can be focused without being a regular tab stop
            Focusable = true;
            IsTabStop = false;
            FocusVisualStyle = null;

            KeyDown += OnControlKeyDown;
            Loaded += OnControlLoaded;
            Unloaded += OnControlUnloaded;
        }

        protected DataGrid DataGrid { get; set; }

        private FrameworkElement _heightGauge;
        private EmptyState _emptyRowsState;
        private FrameworkElement _layoutGrid;

        // corner radius of the clip applied to the layout grid
        private const double BoxCornerRadius = 7;

        // the combo box currently shown in a cell's editing state
        private ComboBox _editingComboBox;

        // the text box currently shown in a cell's editing state
        private TextBox _editingTextBox;

        // true when the edit on a check box cell is started by a single click on the cell - the
        // value is then toggled manually once the edit state is entered
        private bool _toggleCheckBoxOnEditStart;

        // true when the preview handler has already finished the input for the current Enter key
        private bool _enterHandledInPreview;

        // the window hosting the control, used to clear the selection and the keyboard focus
        // once anything outside of the control is clicked
        private Window _hostWindow;

        // the minimum width of the data columns
        private const double ColumnMinWidth = 120;

        // the width of the columns which hold the drag handle and the delete button
        private const double DragColumnWidth = 28;
        private const double DeleteColumnWidth = 32;

        // true while the star sized columns are fixed to their pixel width after a column border
        // was dragged - the ratios are restored once the columns fit into the viewport again
        private bool _columnWidthsFrozen;

        public DataTable ItemsSource
        {
            get => (DataTable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register(nameof(ItemsSource), typeof(DataTable), typeof(PbEditableGrid),
                                          new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PbEditableGrid)d;
            grid.TrackRowsOf(e.OldValue as DataTable, e.NewValue as DataTable);

            grid.Refresh();
        }

        public bool HasRows => (bool)GetValue(HasRowsProperty);

        private static readonly DependencyPropertyKey HasRowsPropertyKey
            = DependencyProperty.RegisterReadOnly(nameof(HasRows), typeof(bool), typeof(PbEditableGrid),
                                                  new PropertyMetadata(false));

        public static readonly DependencyProperty HasRowsProperty = HasRowsPropertyKey.DependencyProperty;

        #region Tracking of added and removed rows

        // watches the rows of the current items source, so that HasRows stays up to date even when
        // rows are added to or removed from the table from somewhere else
        private void TrackRowsOf(DataTable oldTable, DataTable newTable)
        {
            if (oldTable != null)
            {
                oldTable.DefaultView.ListChanged -= OnRowsChanged;
            }

            if (newTable != null)
            {
                newTable.DefaultView.ListChanged += OnRowsChanged;
            }

            UpdateHasRows();
        }

        private void OnRowsChanged(object sender, ListChangedEventArgs e)
        {
            // Any other change, including an added or reset row, is already reflected in
            // Rows.Count, so it is read right away.
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // the state is updated once the deletion has been completed
                Dispatcher.BeginInvoke(new Action(UpdateHasRows), DispatcherPriority.DataBind);
            }
            else
            {
                UpdateHasRows();
            }
        }

        private void UpdateHasRows()
        {
            SetValue(HasRowsPropertyKey, ItemsSource != null && ItemsSource.Rows.Count > 0);
        }

        #endregion

        #region Control

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            if (_hostWindow != null)
            {
                return;
            }

            _hostWindow = Window.GetWindow(this);
            if (_hostWindow != null)
            {
                _hostWindow.PreviewMouseDown += OnHostWindowPreviewMouseDown;
            }
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (_hostWindow == null)
            {
                return;
            }

            _hostWindow.PreviewMouseDown -= OnHostWindowPreviewMouseDown;
            _hostWindow = null;
        }

        private void OnHostWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While a combo box drop down is open, clicks land in its popup, which is outside the
            // control's tree and would otherwise clear the edit.
            if (DataGrid == null || (_editingComboBox != null && _editingComboBox.IsDropDownOpen))
            {
                return;
            }

            // a click anywhere outside of the control clears the selection and the (grid) cell focus
            if (e.OriginalSource is DependencyObject source && IsInsideControl(source))
            {
                return;
            }

            ClearSelectionAndFocus();
        }

        private bool IsInsideControl(DependencyObject source)
        {
            // The visual parent is walked first so that popups, thumbs and other elements outside
            // the logical tree still resolve to this control.
            for (var element = source; element != null; element = GetParentOf(element))
            {
                if (element == this)
                {
                    return true;
                }
            }

            return false;
        }

        // parent lookup that also works for elements (e.g. the thumbs of the grid) which are not
        // in the logical tree
        private static DependencyObject GetParentOf(DependencyObject element)
        {
            // VisualTreeHelper.GetParent accepts only Visual and Visual3D; other objects, such as
            // content elements, fall back to the logical parent.
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }

            return LogicalTreeHelper.GetParent(element);
        }

        private void ClearSelectionAndFocus()
        {
            if (DataGrid == null)
            {
                return;
            }

            // The pending edit is committed before the selection is cleared so that the typed
            // value is not lost when the current cell is reset.
            CommitEdit();

            // Read before the selection is cleared, because clearing the selection can move the
            // keyboard focus on its own.
            var gridHasFocus = DataGrid.IsKeyboardFocusWithin;

            DataGrid.UnselectAll();
            DataGrid.UnselectAllCells();

            // the cell information has to be cleared explicitly, otherwise the selection "restores"
            // itself when the grid gets focus again
            DataGrid.CurrentCell = new DataGridCellInfo();

            if (!gridHasFocus)
            {
                return;
            }

            // move the keyboard focus away from the grid to the control itself - if the grid takes
            // the focus back shortly afterwards without a current cell, it is moved away once more
            Focus();
            // Deferred to input priority so that the check runs after any focus change the grid
            // makes on its own in reaction to the cleared cell.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Nothing is done if a cell became current again, meaning the user clicked back
                // into the grid, or if the focus has already left the grid.
                if (DataGrid.CurrentCell.Column != null || !DataGrid.IsKeyboardFocusWithin)
                {
                    return;
                }

                Focus();
            }), DispatcherPriority.Input);
        }

        private void OnControlKeyDown(object sender, KeyEventArgs e)
        {
            if (DataGrid == null)
            {
                return;
            }

            switch (e.Key)
            {
                // Enter is swallowed here because finishing the input is done by the grid key
                // handlers; without this, Enter would reach the host.
                case Key.Enter:
                    e.Handled = true;
                    break;

                case Key.Tab:
                    MoveToAdjacentDataCell(backwards: (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift, e);
                    break;

                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    MoveCurrentCell(e.Key);
                    e.Handled = true;
                    break;

                case Key.Delete:
                    // delete the currently selected row
                    if (DataGrid.SelectedItem is DataRowView row)
                    {
                        // Removing the DataRow deletes it from the table entirely; OnRowsChanged
                        // then updates HasRows.
                        ItemsSource?.Rows.Remove(row.Row);
                        e.Handled = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the keyboard focus (and the current cell) to the data cell next to the current
        /// one — the next one on Tab, the previous one on Shift+Tab.
        /// </summary>
        private void MoveToAdjacentDataCell(bool backwards, KeyEventArgs e)
        {
            // Data columns are the writable ones in visual order; the drag handle and delete
            // columns are read only and are skipped by keyboard moves.
            var dataColumns = DataGrid.Columns
                                      .Where(c => !c.IsReadOnly)
                                      .OrderBy(c => c.DisplayIndex)
                                      .ToList();
            if (dataColumns.Count == 0 || DataGrid.Items.Count == 0)
            {
                return;
            }

            var item = DataGrid.CurrentCell.Item ?? DataGrid.SelectedItem;
            var index = DataGrid.Items.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            // Without the keyboard focus inside the grid, the move starts outside the row: before
            // the first data column going forward, after the last going backwards.
            var displayIndex = DataGrid.IsKeyboardFocusWithin
                                   ? DataGrid.CurrentCell.Column?.DisplayIndex ?? (backwards ? int.MaxValue : -1)
                                   : backwards ? int.MaxValue : -1;

            var adjacentColumn = backwards
                                     ? dataColumns.LastOrDefault(c => c.DisplayIndex < displayIndex)
                                     : dataColumns.FirstOrDefault(c => c.DisplayIndex > displayIndex);

            // Past the last data column of a row, Tab wraps to the first data column of the next
            // row, and Shift+Tab wraps the other way.
            if (adjacentColumn == null)
            {
                index += backwards ? -1 : 1;
                // Tab in the last cell of the last row, or Shift+Tab in the first cell of the
                // first row, does nothing and leaves e.Handled false, so the default focus move
                // takes place.
                if (index < 0 || index >= DataGrid.Items.Count)
                {
                    return;
                }

                adjacentColumn = backwards ? dataColumns[dataColumns.Count - 1] : dataColumns[0];
            }

            var adjacentItem = DataGrid.Items[index];
            // The key is handled before the commit, so even a failed commit keeps Tab from moving
            // the focus out of the grid.
            e.Handled = true;

            // A failed commit, for example one rejected by a validation rule, leaves the current
            // cell in its edit.
            if (!DataGrid.CommitEdit())
            {
                return;
            }

            DataGrid.SelectedItem = adjacentItem;
            DataGrid.CurrentCell = new DataGridCellInfo(adjacentItem, adjacentColumn);
            DataGrid.ScrollIntoView(adjacentItem, adjacentColumn);

            // DataGrid.BeginEdit() moves the keyboard focus to the cell's editing element by itself
            DataGrid.BeginEdit();
        }

        /// <summary>
        /// Moves the current cell (and the keyboard focus) in the direction of the cursor key.
        /// </summary>
        private void MoveCurrentCell(Key key)
        {
            var dataColumns = DataGrid.Columns
                                      .Where(c => !c.IsReadOnly)
                                      .OrderBy(c => c.DisplayIndex)
                                      .ToList();
            if (dataColumns.Count == 0 || DataGrid.Items.Count == 0)
            {
                return;
            }

            var item = DataGrid.CurrentCell.Item ?? DataGrid.SelectedItem;
            var rowIndex = DataGrid.Items.IndexOf(item);
            // Index inside dataColumns, not the DisplayIndex; it can be -1 or dataColumns.Count
            // when the current cell lies on an icon column.
            var columnIndex = ColumnIndexOfCurrentCell(dataColumns);

            int nextRowIndex;
            int nextColumnIndex;
            // With no current row, any arrow key lands on the first data cell of the first row.
            if (rowIndex < 0)
            {
                // without a current row the navigation starts at the first data cell
                nextRowIndex = 0;
                nextColumnIndex = 0;
            }
            else
            {
                nextRowIndex = rowIndex + (key == Key.Down ? 1 : key == Key.Up ? -1 : 0);
                nextColumnIndex = columnIndex + (key == Key.Right ? 1 : key == Key.Left ? -1 : 0);

                // Arrow keys stop at the grid edges and never wrap, unlike Tab.
                if (nextRowIndex < 0 || nextRowIndex >= DataGrid.Items.Count ||
                    nextColumnIndex < 0 || nextColumnIndex >= dataColumns.Count)
                {
                    return;
                }
            }

            var nextItem = DataGrid.Items[nextRowIndex];
            var nextColumn = dataColumns[nextColumnIndex];

            // Cell-level commit only; the row edit stays open so that a move inside the same row
            // does not end the row's edit.
            if (!DataGrid.CommitEdit(DataGridEditingUnit.Cell, true))
            {
                return;
            }

            DataGrid.SelectedItem = nextItem;
            DataGrid.CurrentCell = new DataGridCellInfo(nextItem, nextColumn);
            DataGrid.ScrollIntoView(nextItem, nextColumn);
            FocusCell(nextItem, nextColumn);
        }

        private int ColumnIndexOfCurrentCell(List<DataGridColumn> dataColumns)
        {
            var displayIndex = DataGrid.CurrentCell.Column?.DisplayIndex ?? -1;

            var index = dataColumns.FindIndex(c => c.DisplayIndex == displayIndex);
            if (index >= 0)
            {
                return index;
            }

            // the current column is not a data column - a position before the first or after the
            // last data column is returned
            return displayIndex <= dataColumns[dataColumns.Count - 1].DisplayIndex ? -1 : dataColumns.Count;
        }

        // gives the keyboard focus to the grid cell of the given item and column
        private void FocusCell(object item, DataGridColumn column)
        {
            // UpdateLayout generates the row container for an item just scrolled into view;
            // without it ContainerFromItem returns null and no cell gets the focus.
            DataGrid.UpdateLayout();

            if (DataGrid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
            {
                FindVisualChildren<DataGridCell>(row)
                    .FirstOrDefault(c => c.Column == column)?
                    .Focus();
            }
        }
        private void OnDataGridKeyDown(object sender, KeyEventArgs e)
        {
            // Enter finishes the input - also when the event was already handled by the grid
            if (e.Key != Key.Enter)
            {
                return;
            }

            // the preview handler has already finished the input for this key press
            if (_enterHandledInPreview)
            {
                _enterHandledInPreview = false;
                e.Handled = true;
                return;
            }

            // Deferred so that the grid's own Enter handling, which moves to the next row,
            // finishes before the input is finished here.
            Dispatcher.BeginInvoke(new Action(FinishInput), DispatcherPriority.Input);
            e.Handled = true;
        }

        // in the last row the edit is committed and a new row is added, in any other row the
        // selection and the focus are cleared
        private void FinishInput()
        {
            if (DataGrid == null)
            {
                return;
            }

            if (!IsCurrentRowLast())
            {
                ClearSelectionAndFocus();
                return;
            }

            // In the last row Enter commits and appends a new row, so entering data row after row
            // needs only the keyboard.
            CommitEdit();
            AddRow();
        }

        private bool IsCurrentRowLast()
        {
            var item = DataGrid.CurrentCell.Item ?? DataGrid.SelectedItem;
            if (item == null || DataGrid.Items.Count == 0)
            {
                return false;
            }

            return DataGrid.Items.IndexOf(item) == DataGrid.Items.Count - 1;
        }

        #endregion

        #region Cell editors

        private void OnPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            if (e.EditingElement is TextBox textBox)
            {
                _editingTextBox = textBox;

                // an invalid text marks the cell with an error contour
                textBox.TextChanged += OnEditingTextChanged;
                UpdateCellErrorContour(textBox);

                // give the focus to the text box if something else holds it
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                }
            }
            else if (e.EditingElement is ComboBox comboBox)
            {
                _editingComboBox = comboBox;

                // The drop down is opened after the cell switches to its editing template; opening
                // it right away would act on an element that is not yet shown.
                Dispatcher.BeginInvoke(new Action(() => comboBox.IsDropDownOpen = true), DispatcherPriority.Input);
            }
            else if (e.EditingElement is CheckBox editingCheckBox)
            {
                // The flag is read and reset at once so that a later edit started by keyboard does
                // not toggle the value as well.
                var toggle = _toggleCheckBoxOnEditStart;
                _toggleCheckBoxOnEditStart = false;

                // Deferred to input priority so the editing check box is in the visual tree and
                // its binding holds the current value before it is toggled and focused.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (toggle)
                    {
                        editingCheckBox.IsChecked = !(editingCheckBox.IsChecked ?? false);
                    }

                    editingCheckBox.Focus();
                }), DispatcherPriority.Input);
            }
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            _editingComboBox = null;

            if (e.EditingElement is TextBox textBox)
            {
                textBox.TextChanged -= OnEditingTextChanged;

                if (e.EditAction == DataGridEditAction.Commit)
                {
                    // A text that is invalid at commit is replaced before the binding writes it
                    // back, so the commit never leaves a value that cannot be converted.
                    MakeTextCommittable(textBox, e.Column, e.Row?.Item);
                }

                _editingTextBox = null;
            }

            // The error contour is removed on both commit and cancel; it lives on the cell and
            // would otherwise stay once the text box is gone.
            ClearCellErrorContour(e.Column?.GetCellContent(e.Row));
        }

        // an invalid text restores the current value of the cell - an empty or still invalid text
        // in a number column falls back to the default of the column
        private void MakeTextCommittable(TextBox textBox, DataGridColumn column, object item)
        {
            // The text is first reset to the cell's current value. If that is still invalid or
            // blank, a number column gets its default below.
            if (!IsTextValid(textBox))
            {
                textBox.Text = TryGetCellText(column, item) ?? string.Empty;
            }

            // A valid, non-blank text is kept as it is; only number columns get the default
            // fallback.
            if (IsTextValid(textBox) && !string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

            var defaultText = TryGetNumberColumnDefault(column);
            if (defaultText != null)
            {
                textBox.Text = defaultText;
            }
        }

        // the column is retrieved by its header (the data column name) - the converter of the
        // binding is applied to the raw value
        private string TryGetCellText(DataGridColumn gridColumn, object item)
        {
            if (!(gridColumn?.Header is string columnName) ||
                !(item is DataRowView rowView) || !rowView.Row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            var value = rowView.Row[columnName];
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }

            // The column converter formats the raw value so that the restored text looks the same
            // as the cell shows it when not editing.
            var converter = (gridColumn as DataGridTextColumn)?.Binding is Binding binding
                                ? binding.Converter
                                : null;

            return Convert.ToString(converter?.Convert(value, typeof(string), null, CultureInfo.CurrentCulture)
                                    ?? value,
                                    CultureInfo.CurrentCulture)
                   ?? string.Empty;
        }

        private string TryGetNumberColumnDefault(DataGridColumn gridColumn)
        {
            // Only double columns get a default; any other type returns null, so their text is
            // left as it is.
            if (ItemsSource == null || string.IsNullOrEmpty(gridColumn?.Header as string) ||
                !ItemsSource.Columns.Contains(gridColumn.Header as string) ||
                ItemsSource.Columns[gridColumn.Header as string].DataType != typeof(double))
            {
                return null;
            }

            var defaultValue = ItemsSource.Columns[gridColumn.Header as string].DefaultValue;
            // A null or DBNull default becomes 0. The number is formatted in the current culture
            // because NumberValidationRule parses with the culture it is given.
            var defaultNumber = defaultValue == null || defaultValue == DBNull.Value ? 0d : Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture);
            return defaultNumber.ToString(CultureInfo.CurrentCulture);
        }

        #endregion

        #region Error state

        private void OnEditingTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                UpdateCellErrorContour(textBox);
            }
        }

        // the contour is painted around the cell itself, not the text box
        private void UpdateCellErrorContour(TextBox textBox)
        {
            // The text box sits inside a DataGridCell; without a cell, such as before it is
            // attached, no contour is drawn.
            var cell = UIHelpers.TryFindParent<DataGridCell>(textBox);
            if (cell == null)
            {
                return;
            }

            if (IsTextValid(textBox))
            {
                // ClearValue instead of setting a value, so that the cell style's border comes
                // back.
                cell.ClearValue(Control.BorderBrushProperty);
                cell.ClearValue(Control.BorderThicknessProperty);
                return;
            }

            cell.BorderThickness = new Thickness(1);
            // Red is used when the ErrorStatusBrush resource is not found.
            cell.BorderBrush = TryFindResource("ErrorStatusBrush") as Brush ?? Brushes.Red;
        }

        // a text which will not be committable to its value (e.g. a number binding) - the value of the
        // item stays untouched in that case
        private static bool IsTextValid(TextBox textBox)
        {
            var validationRules = textBox.GetBindingExpression(TextBox.TextProperty)?.ParentBinding?.ValidationRules;

            // A binding without validation rules counts as valid.
            return validationRules?.All(rule => rule.Validate(textBox.Text, CultureInfo.CurrentCulture).IsValid)
                   ?? true;
        }

        private static void ClearCellErrorContour(FrameworkElement cellContent)
        {
            if (UIHelpers.TryFindParent<DataGridCell>(cellContent) is DataGridCell cell)
            {
                cell.ClearValue(Control.BorderBrushProperty);
                cell.ClearValue(Control.BorderThicknessProperty);
            }
        }

        #endregion

        #region Auto sized columns

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            DataGrid = GetTemplateChild("PART_DataGrid") as DataGrid;
            if (DataGrid != null)
            {
                DataGrid.AutoGenerateColumns = false;
                // Rows are added only through AddRow, which also sets the new row current and
                // starts its edit.
                DataGrid.CanUserAddRows = false;
                DataGrid.CanUserDeleteRows = true;
                DataGrid.CanUserReorderColumns = true;
                DataGrid.CanUserSortColumns = false;
                DataGrid.SelectionMode = DataGridSelectionMode.Single;
                DataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
                DataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                DataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;

                DataGrid.ColumnReordering += OnColumnReordering;
                DataGrid.ColumnReordered += OnColumnReordered;
                DataGrid.PreviewMouseLeftButtonDown += OnDataGridPreviewMouseLeftButtonDown;
                DataGrid.PreviewKeyDown += OnDataGridPreviewKeyDown;
                // handledEventsToo is true because the grid marks Enter as handled itself; without
                // it this handler would never run for Enter.
                DataGrid.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnDataGridKeyDown), true);

                DataGrid.PreparingCellForEdit += OnPreparingCellForEdit;
                DataGrid.CellEditEnding += OnCellEditEnding;

                DataGrid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnGridButtonClick));

                // when the user drags a column border, the star sized columns may get fixed to their
                // current width
                DataGrid.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(OnGridThumbDragStarted), true);

                DataGrid.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnGridScrollChanged));

                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(DataGrid, true);
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(DataGrid, true);
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(DataGrid, new RowDropHandler(this));
            }

            _heightGauge = GetTemplateChild("HeightGauge") as FrameworkElement;
            if (_heightGauge != null)
            {
                // A new height for the available space changes how many whole rows fit.
                _heightGauge.SizeChanged += (_, _) => UpdateGridMaxHeight();
            }

            _emptyRowsState = GetTemplateChild("PART_EmptyRowsState") as EmptyState;
            if (_emptyRowsState != null)
            {
                _emptyRowsState.FirstActionButtonClick += (_, _) => AddRow();
            }

            _layoutGrid = GetTemplateChild("LayoutGrid") as FrameworkElement;
            if (_layoutGrid != null)
            {
                _layoutGrid.SizeChanged += (_, _) => UpdateCornerClip();
                UpdateCornerClip();
            }

            var addRowButton = GetTemplateChild("PART_AddRowButton") as ButtonBase;
            if (addRowButton != null)
            {
                addRowButton.Click += (_, _) => AddRow();

                // the height gauge reserves the space of that button at its bottom
                addRowButton.SizeChanged += (_, _) => UpdateHeightGaugeReserve(addRowButton);
                UpdateHeightGaugeReserve(addRowButton);
            }
        }

        // rounds the corners of the layout grid
        private void UpdateCornerClip()
        {
            if (_layoutGrid == null)
            {
                return;
            }

            // A zero sized clip would hide the content, so no clip is set until the grid has a
            // size.
            if (_layoutGrid.ActualWidth <= 0 || _layoutGrid.ActualHeight <= 0)
            {
                _layoutGrid.Clip = null;
                return;
            }

            _layoutGrid.Clip = new RectangleGeometry(new Rect(0, 0, _layoutGrid.ActualWidth, _layoutGrid.ActualHeight),
                                                     BoxCornerRadius, BoxCornerRadius);
        }

        private void UpdateHeightGaugeReserve(FrameworkElement addRowButton)
        {
            if (_heightGauge == null)
            {
                return;
            }

            _heightGauge.Margin = new Thickness(0, 0, 0,
                                                addRowButton.ActualHeight + addRowButton.Margin.Top + addRowButton.Margin.Bottom);
        }

        // the height gauge is the available space - the grid's maximum height is the column header,
        // a potentially visible horizontal scroll bar and as many whole rows as fit into the rest
        private void UpdateGridMaxHeight()
        {
            if (DataGrid == null || _heightGauge == null)
            {
                return;
            }

            var horizontalScrollBarHeight = GetHorizontalScrollBarHeight();
            var headerAndScrollBarHeight = DataGrid.ColumnHeaderHeight + horizontalScrollBarHeight;

            // A NaN RowHeight fails the <= 0 test as well, since comparisons with NaN are false,
            // so the method returns in that case too.
            if (double.IsNaN(_heightGauge.ActualHeight) || double.IsNaN(headerAndScrollBarHeight) ||
                DataGrid.RowHeight <= 0)
            {
                return;
            }

            var availableGridHeight = _heightGauge.ActualHeight - headerAndScrollBarHeight;
            if (availableGridHeight <= 0)
            {
                return;
            }

            // at least one row, otherwise as many whole rows as fit
            var rowsHeight = Math.Max(1, Math.Floor(availableGridHeight / DataGrid.RowHeight)) * DataGrid.RowHeight;

            // The header and scroll bar are added back so that only the row area is cut to whole
            // rows.
            DataGrid.MaxHeight = DataGrid.ColumnHeaderHeight + rowsHeight + horizontalScrollBarHeight;

            // the empty state covers the area of the rows below the column header
            if (_emptyRowsState != null)
            {
                _emptyRowsState.Height = rowsHeight;
                _emptyRowsState.Margin = new Thickness(0, DataGrid.ColumnHeaderHeight, 0, 0);
            }
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            BuildColumns();
        }

        public void Refresh()
        {
            if (!TemplateApplied)
            {
                return;
            }

            BuildColumns();
        }

        /// <summary>
        /// Commits the edit of the cell and the edit of the row which the grid may currently have
        /// in progress.
        /// </summary>
        public void CommitEdit()
        {
            if (DataGrid == null)
            {
                return;
            }

            DataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            DataGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        private void BuildColumns()
        {
            if (DataGrid == null)
            {
                return;
            }

            // The ItemsSource is detached while the columns are rebuilt, so no rows are generated
            // against an incomplete set of columns.
            DataGrid.Columns.Clear();
            DataGrid.ItemsSource = null;
            // New star columns already fit, so a frozen state left over from the old columns would
            // wrongly restore ratios.
            _columnWidthsFrozen = false;

            var table = ItemsSource;
            // A table without columns shows no grid columns at all, not even the icon columns.
            if (table == null || table.Columns.Count == 0)
            {
                return;
            }

            // the drag handle column comes first, the delete button column last
            DataGrid.Columns.Add(CreateFixedIconColumn("PbEditableGridDragCellTemplate", DragColumnWidth));

            var isFirstColumn = true;
            foreach (DataColumn column in table.Columns)
            {
                var gridColumn = CreateColumn(column);

                // the data columns share the width evenly and never get smaller than the minimum width
                gridColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                gridColumn.MinWidth = ColumnMinWidth;

                if (isFirstColumn)
                {
                    gridColumn.HeaderStyle = TryFindResource("PbEditableGridFirstColumnHeaderStyle") as Style;
                    isFirstColumn = false;
                }

                DataGrid.Columns.Add(gridColumn);
            }

            DataGrid.Columns.Add(CreateFixedIconColumn("PbEditableGridDeleteCellTemplate", DeleteColumnWidth));

            DataGrid.ItemsSource = table.DefaultView;
        }

        // dragging a column border while the grid scrolls horizontally fixes the star sized columns
        // to their current width
        private void OnGridThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            // Only the thumbs of column headers count; the scroll bar thumbs raise DragStarted as
            // well.
            if (e.OriginalSource is Thumb thumb &&
                thumb.TemplatedParent is DataGridColumnHeader &&
                DataGrid != null && IsHorizontallyScrollable())
            {
                foreach (var gridColumn in DataGrid.Columns)
                {
                    // While the grid scrolls, star widths would be redistributed on every resize
                    // of a column. Fixed pixel widths let the dragged border move on its own.
                    if (gridColumn.Width.UnitType == DataGridLengthUnitType.Star)
                    {
                        gridColumn.Width = new DataGridLength(gridColumn.ActualWidth);
                    }
                }

                _columnWidthsFrozen = true;
            }
        }

        private bool IsHorizontallyScrollable()
        {
            // The property pattern is also false when no scroll viewer is found.
            return GetGridScrollViewer() is { ScrollableWidth: > 0 };
        }

        // the scroll viewer of the data grid's own template
        private ScrollViewer GetGridScrollViewer()
        {
            return DataGrid != null
                       ? FindVisualChildren<ScrollViewer>(DataGrid)
                           .FirstOrDefault(viewer => viewer.TemplatedParent == DataGrid)
                       : null;
        }

        private double GetHorizontalScrollBarHeight()
        {
            var viewer = GetGridScrollViewer();

            return viewer != null && viewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible
                       ? FindVisualChildren<ScrollBar>(viewer)
                               .FirstOrDefault(bar => bar.Orientation == Orientation.Horizontal)?.ActualHeight ?? 0
                       : 0;
        }

        // updates the maximum height and restores the width ratios of frozen columns once they fit
        // into the viewport again
        private void OnGridScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataGrid == null)
            {
                return;
            }

            // only the scroll viewer of the grid itself counts
            if (!(e.OriginalSource is ScrollViewer viewer) || viewer.TemplatedParent != DataGrid)
            {
                return;
            }

            // A horizontal scroll bar showing or hiding changes the viewport height or extent
            // width, which changes the space left for rows.
            if (e.ViewportHeightChange != 0 || e.ViewportWidthChange != 0 || e.ExtentWidthChange != 0)
            {
                UpdateGridMaxHeight();
            }

            if (!_columnWidthsFrozen)
            {
                return;
            }

            // Plain scrolling changes only the offsets and must not restore the ratios.
            if (e.ViewportWidthChange == 0 && e.ExtentWidthChange == 0)
            {
                return;
            }

            // Ratios are restored only once every column fits, since star sizing in a scrolling
            // grid would squeeze the columns again.
            if (e.ExtentWidth > e.ViewportWidth)
            {
                return;
            }

            _columnWidthsFrozen = false;

            foreach (var gridColumn in DataGrid.Columns)
            {
                // only resizable pixel sized columns get a ratio again - the fixed icon columns stay
                if (gridColumn.CanUserResize && gridColumn.Width.UnitType == DataGridLengthUnitType.Pixel)
                {
                    // The pixel width becomes the star factor. Example: widths 150 and 300 become
                    // 150* and 300*, keeping the 1:2 ratio the user dragged.
                    gridColumn.Width = new DataGridLength(gridColumn.ActualWidth, DataGridLengthUnitType.Star);
                }
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// Creates a fixed width column which holds an icon button - it can not be resized,
        /// reordered or sorted.
        /// </summary>
        private DataGridTemplateColumn CreateFixedIconColumn(string cellTemplateKey, double width)
        {
            return new DataGridTemplateColumn
            {
                CellTemplate = TryFindResource(cellTemplateKey) as DataTemplate,
                HeaderStyle = TryFindResource("PbEditableGridIconColumnHeaderStyle") as Style,
                CellStyle = TryFindResource("PbEditableGridIconCellStyle") as Style,

                Header = string.Empty,

                Width = new DataGridLength(width),
                MinWidth = width,
                CanUserReorder = false,
                CanUserResize = false,
                CanUserSort = false,
                IsReadOnly = true
            };
        }

        private DataGridColumn CreateColumn(DataColumn column)
        {
            // A missing key is passed on as null; the "as" casts below also give null for a
            // constraint of another type, and such a column then falls back to a plain text
            // column.
            var constraint = column.ExtendedProperties.ContainsKey("Constraint") ? column.ExtendedProperties["Constraint"] : null;

            DataGridColumn gridColumn;
            if (column.DataType == typeof(bool))
            {
                gridColumn = new DataGridCheckBoxColumn
                {
                    Binding = new Binding(column.ColumnName) { Mode = BindingMode.TwoWay },
                    ElementStyle = CreateCenteredCheckBoxStyle(),
                    EditingElementStyle = CreateCenteredCheckBoxStyle()
                };
            }
            else if (column.DataType == typeof(double))
            {
                gridColumn = CreateNumberColumn(column, constraint as NumberElementConstraint);
            }
            else
            {
                gridColumn = CreateStringColumn(column, constraint as StringElementConstraint);
            }

            if (gridColumn is DataGridTextColumn textColumn)
            {
                if (TryFindResource("PbEditableGridTextEditingStyle") is Style editingStyle)
                {
                    textColumn.EditingElementStyle = editingStyle;
                }
            }

            gridColumn.Header = column.ColumnName;
            gridColumn.HeaderTemplate = TryFindResource("PbEditableGridHeaderTemplate") as DataTemplate;
            return gridColumn;
        }

        private Style CreateCenteredCheckBoxStyle()
        {
            var checkBoxStyle = TryFindResource(typeof(CheckBox)) as Style;

            // Based on the implicit check box style so that the theme look is kept and only the
            // alignment changes.
            var centeredStyle = new Style(typeof(CheckBox), checkBoxStyle);
            centeredStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            centeredStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            centeredStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));

            return centeredStyle;
        }

        private DataGridColumn CreateNumberColumn(DataColumn column, NumberElementConstraint constraint)
        {
            var binding = new Binding(column.ColumnName)
            {
                Mode = BindingMode.TwoWay,
                ValidationRules = { new NumberValidationRule() }
            };

            if (constraint != null)
            {
                binding.Converter = new NumberFormatConverter
                {
                    Min = (double)constraint.Min.Value,
                    Max = (double)constraint.Max.Value,
                    TickSize = (double)constraint.TickSize.Value
                };
            }

            return new DataGridTextColumn { Binding = binding };
        }

        private DataGridColumn CreateStringColumn(DataColumn column, StringElementConstraint constraint)
        {
            if (constraint != null)
            {
                // a list of values makes a combo box column, a single string is a regular expression
                var values = constraint.Values switch
                {
                    string[] array => array,
                    JArray jArray => jArray.ToObject<string[]>(),
                    _ => null
                };

                // An empty list does not make a combo box column; it is checked as a pattern next.
                if (values != null && values.Any())
                {
                    return CreateComboColumn(column, values);
                }

                if (constraint.Values is string pattern && !string.IsNullOrEmpty(pattern))
                {
                    return new DataGridTextColumn
                    {
                        Binding = new Binding(column.ColumnName)
                        {
                            Mode = BindingMode.TwoWay,
                            ValidationRules = { new RegexValidationRule { Pattern = pattern } }
                        }
                    };
                }
            }

            return new DataGridTextColumn
            {
                Binding = new Binding(column.ColumnName) { Mode = BindingMode.TwoWay }
            };
        }

        private DataGridColumn CreateComboColumn(DataColumn column, string[] values)
        {
            return new DataGridComboBoxColumn
            {
                ItemsSource = values,
                SelectedItemBinding = new Binding(column.ColumnName)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                EditingElementStyle = CreateGridComboBoxStyle(true),
                ElementStyle = CreateGridComboBoxStyle(false)
            };
        }

        private Style CreateGridComboBoxStyle(bool interactive)
        {
            // Without the base ComboBoxStyle, null is returned and the column keeps the default
            // combo box look.
            if (!(TryFindResource("ComboBoxStyle") is Style comboBoxStyle))
            {
                return null;
            }

            var cellComboBoxStyle = new Style(typeof(ComboBox), comboBoxStyle);
            // NaN clears the fixed height of the base style so that the combo box fills the row
            // height.
            cellComboBoxStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, double.NaN));
            cellComboBoxStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));
            cellComboBoxStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch));

            if (!interactive)
            {
                // The display element is neither hit testable nor focusable, so clicks reach the
                // cell and start the edit instead of opening the display combo box.
                cellComboBoxStyle.Setters.Add(new Setter(IsHitTestVisibleProperty, false));
                cellComboBoxStyle.Setters.Add(new Setter(FocusableProperty, false));
            }

            return cellComboBoxStyle;
        }

        private void OnDataGridPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataGrid == null || (_editingComboBox != null && _editingComboBox.IsDropDownOpen))
            {
                return;
            }

            var cell = UIHelpers.TryFindFromPoint<DataGridCell>(DataGrid, e.GetPosition(DataGrid));
            // A click on a cell already in edit goes to its editor unchanged.
            if (cell == null || cell.IsEditing)
            {
                return;
            }

            if (cell.IsReadOnly)
            {
                // cells of a read only column (the drag handle, the delete button) shouldn't stay
                // the current cell
                MoveCurrentCellOffIconCell();
                return;
            }

            if (!cell.IsFocused)
            {
                cell.Focus();
            }

            if (cell.DataContext != null)
            {
                DataGrid.SelectedItem = cell.DataContext;
            }

            // a check box gets toggled manually once its edit state is entered
            _toggleCheckBoxOnEditStart = cell.Column is DataGridCheckBoxColumn;

            // BeginEdit with the mouse event lets the grid pass the click on to the editing
            // element, such as placing the caret in a text box.
            DataGrid.BeginEdit(e);

            // the click must not reach the check box as well, otherwise it would be toggled twice
            if (_toggleCheckBoxOnEditStart)
            {
                e.Handled = true;
            }
        }

        // moves the current cell from a read only icon column to the first data column of the row
        private void MoveCurrentCellOffIconCell()
        {
            Dispatcher.BeginInvoke(new Action(delegate
            {
                // Only acts if the current cell is still on an icon column once the click has been
                // processed.
                if (DataGrid?.CurrentCell.Column?.IsReadOnly != true)
                {
                    return;
                }

                // the first data column in the visual order
                var column = DataGrid.Columns.OrderBy(c => c.DisplayIndex).FirstOrDefault(c => !c.IsReadOnly);

                DataGrid.CurrentCell = column != null
                                           ? new DataGridCellInfo(DataGrid.CurrentCell.Item, column)
                                           : new DataGridCellInfo();

                // The focus moves back to the control so that no icon cell holds the keyboard
                // focus.
                if (DataGrid.IsKeyboardFocusWithin)
                {
                    Focus();
                }
            }), DispatcherPriority.Input);
        }

        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataGrid == null)
            {
                return;
            }

            _enterHandledInPreview = false;

            // Tab is handled in the preview phase, ahead of the grid's own Tab handling, which
            // would also stop on the icon columns.
            if (e.Key == Key.Tab)
            {
                MoveToAdjacentDataCell(backwards: (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift, e);
                return;
            }

            if (e.Key == Key.Enter)
            {
                // don't intervene while a combo box of the grid is dropped down - the keyboard
                // is used for selecting an entry of the list
                if (_editingComboBox != null && _editingComboBox.IsDropDownOpen)
                {
                    return;
                }

                _enterHandledInPreview = true;
                FinishInput();
                e.Handled = true;
                return;
            }

            // With Alt held, WPF reports the key as Key.System and puts the real key in SystemKey.
            if (e.Key == Key.F4 || (e.SystemKey == Key.Down && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt))
            {
                // F4 and Alt+Down start editing the current data cell
                if (DataGrid.CurrentCell.Column?.IsReadOnly == false)
                {
                    DataGrid.BeginEdit();
                    e.Handled = true;
                }

                return;
            }

            if (e.Key is Key.Left or Key.Right or Key.Up or Key.Down)
            {
                // Arrow keys stay with the editor while the caret can still move in the text or a
                // drop down is open.
                if (IsArrowKeyOwnedByCellEditor(e.Key))
                {
                    return;
                }

                MoveCurrentCell(e.Key);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape && _editingTextBox != null)
            {
                // Escape restores the current value of the cell and ends the edit
                var textBox = _editingTextBox;
                // The text is reset to the stored value and then committed, so the edit ends with
                // the old value unchanged instead of being cancelled.
                textBox.Text = TryGetCellText(DataGrid.CurrentCell.Column, DataGrid.CurrentCell.Item) ?? string.Empty;
                DataGrid.CommitEdit(DataGridEditingUnit.Cell, true);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Tells whether the cursor key is used by the cell editor itself - an open combo box, or a
        /// text box whose caret can still move to the left or right.
        /// </summary>
        private bool IsArrowKeyOwnedByCellEditor(Key key)
        {
            if (_editingComboBox is { IsDropDownOpen: true })
            {
                return true;
            }

            if (_editingTextBox == null || key is Key.Up or Key.Down)
            {
                return false;
            }

            // With a selection, Left or Right first collapses it inside the text box.
            if (_editingTextBox.SelectionLength > 0)
            {
                return true;
            }

            // Example: in "abc" with the caret at 3, Right leaves the cell, while Left stays in
            // the text box.
            return key == Key.Left ? _editingTextBox.CaretIndex > 0 : _editingTextBox.CaretIndex < _editingTextBox.Text.Length;
        }

        /// <summary>
        /// Adds a new row to the table, selects it and starts editing its first data cell.
        /// </summary>
        public void AddRow()
        {
            var table = ItemsSource;
            if (table == null || table.Columns.Count == 0)
            {
                return;
            }

            // Rows.Add raises ListChanged on the default view, which sets HasRows and hides the
            // empty state.
            table.Rows.Add(table.NewRow());

            if (DataGrid == null)
            {
                return;
            }

            // UpdateLayout generates the new row before it is selected, scrolled to and edited.
            DataGrid.UpdateLayout();

            var view = table.DefaultView;
            if (view.Count == 0)
            {
                return;
            }

            // The new row is taken as the last item of the default view; this holds as long as the
            // view is unsorted and unfiltered.
            var newRow = view[view.Count - 1];

            DataGrid.SelectedItem = newRow;
            DataGrid.ScrollIntoView(newRow);

            // the first writable column, so the new row is ready for editing right away
            var firstDataColumn = DataGrid.Columns.FirstOrDefault(c => !c.IsReadOnly);

            if (firstDataColumn != null)
            {
                DataGrid.CurrentCell = new DataGridCellInfo(newRow, firstDataColumn);
                DataGrid.BeginEdit();
            }
        }

        private void OnGridButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as ButtonBase ?? UIHelpers.TryFindParent<ButtonBase>(e.OriginalSource as DependencyObject);
            // Only buttons tagged "DeleteRow" act; other buttons in cells keep their click.
            if(button?.Tag is not "DeleteRow")
            {
                return;
            }

            // the delete button removes the row it belongs to
            if (button?.DataContext is DataRowView row)
            {
                ItemsSource?.Rows.Remove(row.Row);
                e.Handled = true;
            }
        }
        #endregion

        #region Column reordering

            private void OnColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
            {
                if (DataGrid == null)
                {
                    return;
                }

                // The grid's own drop indicator is turned off; ColumnDropAdorner draws a line
                // instead.
                e.DropLocationIndicator = null;

                var adornerLayer = AdornerLayer.GetAdornerLayer(DataGrid);
                if (adornerLayer == null)
                {
                    return;
                }

                // orange is the fallback if the resource is missing
                var brush = TryFindResource("OrangeStyleButtonBackground") as Brush ?? Brushes.Orange;

                _columnDropAdorner = new ColumnDropAdorner(DataGrid, brush);
                adornerLayer.Add(_columnDropAdorner);

                // Mouse events are watched on the window because the column header captures the
                // mouse during the drag, so the grid's own events are not enough.
                _reorderWindow = Window.GetWindow(DataGrid);
                if (_reorderWindow != null)
                {
                    _reorderWindow.PreviewMouseMove += OnReorderMouseMove;
                    _reorderWindow.PreviewMouseLeftButtonUp += OnReorderMouseUp;
                }

                UpdateColumnDropPosition();
            }

            private void OnReorderMouseMove(object sender, MouseEventArgs e)
            {
                UpdateColumnDropPosition();
            }

            private void OnReorderMouseUp(object sender, MouseButtonEventArgs e)
            {
                EndColumnDropIndicator();
            }

        // applies the new visual order of the data columns to the ordinals of the table columns
        private void OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // The indicator is removed first, even when there is no table, so no adorner or window
            // handler is left behind.
            EndColumnDropIndicator();

            var table = ItemsSource;
            if (table == null)
            {
                return;
            }

            // Only columns whose header names a table column count; the icon columns have an empty
            // header and are left out.
            var dataColumns = DataGrid.Columns
                                      .Where(c => c.Header is string header && !string.IsNullOrEmpty(header) && table.Columns.Contains(header))
                                      .OrderBy(c => c.DisplayIndex)
                                      .ToList();

            // SetOrdinal in ascending visual order gives each data column its place. Example: the
            // visual order C, A, B sets C to 0, then A to 1, then B to 2.
            for (var i = 0; i < dataColumns.Count; i++)
            {
                table.Columns[(string)dataColumns[i].Header].SetOrdinal(i);
            }
        }

        private void UpdateColumnDropPosition()
        {
            if(_columnDropAdorner == null || DataGrid == null)
            {
                return;
            }

            var mouseX = Mouse.GetPosition(DataGrid).X;

            var headers = FindVisualChildren<DataGridColumnHeader>(DataGrid)
                                  .Where(h => h.Column != null && h.ActualWidth > 0)
                                  .Select(h => new
                                  {
                                      Left = h.TransformToAncestor(DataGrid).Transform(new Point(0, 0)).X,
                                      ActualWidth = h.ActualWidth
                                  })
                                  .OrderBy(h => h.Left)
                                  .ToList();

            if (headers.Count == 0)
            {
                _columnDropAdorner.Visibility = Visibility.Hidden;
                return;
            }

            // the indicator sits on the left border of the first header whose center lies right of
            // the pointer, or on the right border of the last header
            var columnIndex = headers.Count(h => h.Left + h.ActualWidth / 2 < mouseX);
            var dropX = columnIndex < headers.Count
                            ? headers[columnIndex].Left
                            : headers[headers.Count - 1].Left + headers[headers.Count - 1].ActualWidth;

            _columnDropAdorner.Visibility = Visibility.Visible;
            _columnDropAdorner.SetX(dropX);
        }

        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T match)
                {
                    yield return match;
                }

                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        private void EndColumnDropIndicator()
        {
            if (_reorderWindow != null)
            {
                _reorderWindow.PreviewMouseMove -= OnReorderMouseMove;
                _reorderWindow.PreviewMouseLeftButtonUp -= OnReorderMouseUp;
                _reorderWindow = null;
            }

            if(_columnDropAdorner != null && DataGrid != null)
            {
                // The adorner layer is looked up again; if none is found, no removal can be made,
                // but the reference is dropped anyway.
                AdornerLayer.GetAdornerLayer(DataGrid)?.Remove(_columnDropAdorner);
            }

            _columnDropAdorner = null;
        }

        private ColumnDropAdorner _columnDropAdorner;

        // the window whose mouse events are watched while a column is dragged
        private Window _reorderWindow;

        private sealed class RegexValidationRule : ValidationRule
        {
            public string Pattern { get; set; }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                var text = (value?.ToString()) ?? string.Empty;

                // Regex.IsMatch finds a match anywhere in the text unless the pattern is anchored
                // with ^ and $.
                return Regex.IsMatch(text, Pattern)
                       ? ValidationResult.ValidResult
                       : new ValidationResult(false, "regex mismatch");
            }
        }

        // an empty text or a text which parses as a number is valid
        private sealed class NumberValidationRule : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                var text = (value?.ToString()) ?? string.Empty;
                if (string.IsNullOrEmpty(text))
                {
                    return ValidationResult.ValidResult;
                }

                // NumberStyles.Any allows thousands separators, currency symbols, parentheses and
                // exponents in the culture given.
                return double.TryParse(text, NumberStyles.Any, cultureInfo, out _)
                           ? ValidationResult.ValidResult
                           : new ValidationResult(false, "not a number");
            }
        }

        /// <summary>
        /// Draws the indicator line at the position a dragged column would be dropped at.
        /// </summary>
        private sealed class ColumnDropAdorner : Adorner
        {
            private readonly Pen _pen;
            private double _x;

            public ColumnDropAdorner(UIElement adornedElement, Brush brush) : base(adornedElement)
            {
                IsHitTestVisible = false;

                _pen = new Pen(brush, 2);
                // Freezing the pen lets it be reused on every render without change tracking.
                _pen.Freeze();
            }

            public void SetX(double x)
            {
                _x = x;
                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // Hidden keeps the adorner in the layer but draws nothing.
                if (Visibility != Visibility.Visible)
                {
                    return;
                }

                var height = ((FrameworkElement)AdornedElement).ActualHeight;
                drawingContext.DrawLine(_pen, new Point(_x, 0), new Point(_x, height));
            }
        }

        /// <summary>
        /// Moves a dragged row to the position it is dropped at.
        /// </summary>
        private sealed class RowDropHandler : IDropTarget
        {
            private readonly PbEditableGrid _owner;

            public RowDropHandler(PbEditableGrid owner)
            {
                _owner = owner;
            }

            public void DragOver(IDropInfo dropInfo)
            {
                // Only a row dragged onto another row gets the move effect; anything else keeps
                // the default effect and is not accepted.
                if (dropInfo.Data is DataRowView && dropInfo.TargetItem is DataRowView)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }

            public void Drop(IDropInfo dropInfo)
            {
                var table = _owner.ItemsSource;
                if (table == null || dropInfo.Data is not DataRowView dragged)
                {
                    return;
                }

                // the values are copied into a new row which is inserted at the drop position
                var values = dragged.Row.ItemArray.ToArray();
                var index = table.Rows.IndexOf(dragged.Row);
                if (index < 0)
                {
                    return;
                }

                var insertIndex = dropInfo.InsertIndex;
                table.Rows.RemoveAt(index);
                // The drop index was counted with the dragged row still in place; removing a row
                // above the target shifts every later row up by one. Example: row 1 dropped at
                // insert index 4 lands at index 3 once row 1 is gone.
                if (index < insertIndex)
                {
                    insertIndex--;
                }

                // Clamped to 0..Count so that InsertAt never throws for an index past the end; an
                // index equal to Count appends the row.
                insertIndex = Math.Max(0, Math.Min(insertIndex, table.Rows.Count));

                // A fresh row is inserted because a removed DataRow cannot be inserted into its
                // table again as it stands.
                var row = table.NewRow();
                row.ItemArray = values;
                table.Rows.InsertAt(row, insertIndex);
            }
        }
        #endregion
    }
}
