// Stand-in for Syncfusion.SfGrid.WPF (Syncfusion's data grid; paid licence, not served). A plain
// control deriving from Control with the properties, columns and events the code and XAML use; it
// draws WPF's DataGrid (Themes/Generic.xaml) on its items (a DataTable through its view) with its
// columns (or the DataGrid's own when it has none to generate), selecting one row at a time; a click on
// a drawn record cell or row header raises CellTapped (a right click on a cell also opens the record
// context menu). The drawn grid's cell and row edits, deletes, copies and current cell raise the grid's
// edit, validation, delete and copy events, and its current cell manager follows and drives them. No
// licence logic.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Syncfusion.UI.Xaml.Grid;

public enum GridLengthUnitType { None, Auto, AutoLastColumnFill, AutoWithLastColumnFill, SizeToCells, SizeToHeader, Star }
public enum AddNewRowPosition { None, FixedTop, Top, Bottom }
public enum EditTrigger { OnTap, OnDoubleTap }
public enum GridLinesVisibility { None, Horizontal, Vertical, Both }
public enum NavigationMode { Cell, Row }
public enum GridSelectionMode { None, Single, Multiple, Extended }
public enum GridSelectionUnit { Row, Cell, Any }
public enum GridValidationMode { None, InEdit, InView }
public enum UseDrawing { None, Default }
public enum ScrollAxisBehavior { Enabled, Disabled, UseScrollBarVisibility }

public class GridColumn : DependencyObject
{
    public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(GridColumn));
    public static readonly DependencyProperty MappingNameProperty = DependencyProperty.Register(nameof(MappingName), typeof(string), typeof(GridColumn));
    public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(double), typeof(GridColumn), new PropertyMetadata(double.NaN));
    public static readonly DependencyProperty ColumnSizerProperty = DependencyProperty.Register(nameof(ColumnSizer), typeof(GridLengthUnitType), typeof(GridColumn));
    public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(GridColumn), new PropertyMetadata(true));
    public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(GridColumn));
    public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(nameof(IsHidden), typeof(bool), typeof(GridColumn));

    public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public string MappingName { get => (string)GetValue(MappingNameProperty); set => SetValue(MappingNameProperty, value); }
    public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    public GridLengthUnitType ColumnSizer { get => (GridLengthUnitType)GetValue(ColumnSizerProperty); set => SetValue(ColumnSizerProperty, value); }
    public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
    public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    public bool IsHidden { get => (bool)GetValue(IsHiddenProperty); set => SetValue(IsHiddenProperty, value); }

    public double ActualWidth => double.IsNaN(Width) ? 0 : Width;
    public double MinimumWidth { get; set; }
    public bool AllowResizing { get; set; }
    public bool IsReadOnly { get; set; }
    public BindingBase DisplayBinding { get; set; }
    public BindingBase ValueBinding { get; set; }
}

public class GridTextColumn : GridColumn
{
}

/// <summary>DataContext of the record context menu: the record it was opened on.</summary>
public class GridRecordContextMenuInfo
{
    public object Record { get; init; }
}

public class GridCheckBoxColumn : GridColumn
{
    public bool IsThreeState { get; set; }
}

/// <summary>A cell of the grid; its DataContext is the row's record.</summary>
public class GridCell : ContentControl
{
    public GridColumn Column { get; set; }
    public GridColumnBase ColumnBase { get; set; }
}

public class GridColumnBase
{
    public int RowIndex { get; set; }
    public int ColumnIndex { get; set; }
    public GridColumn GridColumn { get; set; }
}

/// <summary>
/// The header cell of a column: its header text through the column's or the grid's header template. The drawn DataGrid's
/// column header is a button, which takes the mouse on a left press so that the template never gets the release; the
/// cell keeps the left press to itself.
/// </summary>
public class GridHeaderCellControl : ContentControl
{
    internal GridHeaderCellControl(GridColumn column, DataTemplate gridHeaderTemplate)
    {
        Column = column;
        Content = column.HeaderText ?? column.MappingName;
        ContentTemplate = column.HeaderTemplate ?? gridHeaderTemplate;
    }

    public GridColumn Column { get; set; }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => e.Handled = true;
}

/// <summary>The row header cell of a row; its DataContext is the row's record.</summary>
public class GridRowHeaderCell : GridCell
{
    public int RowIndex { get; set; }
}

public enum ContextMenuType { RecordCell, Header, GroupDropAreaItem, GroupCaption, GroupSummary, TableSummary }

public class GridCellTappedEventArgs : EventArgs
{
    public object OriginalSender { get; init; }
    public GridColumn Column { get; init; }
    public RowColumnIndex RowColumnIndex { get; init; }
    public System.Windows.Input.MouseButton ChangedButton { get; init; }
}

public class GridContextMenuEventArgs : EventArgs
{
    public ContextMenuType ContextMenuType { get; init; }
    public RowColumnIndex RowColumnIndex { get; init; }
    public bool Handled { get; set; }
}

public class GridItemsSourceChangedEventArgs : EventArgs
{
    public object OldItemsSource { get; init; }
    public object NewItemsSource { get; init; }
}

public class GridNumericColumn : GridColumn
{
    public int NumberDecimalDigits { get; set; }
}

public class GridTemplateColumn : GridColumn
{
    public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(GridTemplateColumn));
    public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register(nameof(EditTemplate), typeof(DataTemplate), typeof(GridTemplateColumn));

    public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
    public DataTemplate EditTemplate { get => (DataTemplate)GetValue(EditTemplateProperty); set => SetValue(EditTemplateProperty, value); }
}

public class Columns : ObservableCollection<GridColumn>
{
    public GridColumn this[string mappingName] => this.FirstOrDefault(c => c.MappingName == mappingName);
}

public class AutoGeneratingColumnArgs : EventArgs
{
    public AutoGeneratingColumnArgs(GridColumn column) => Column = column;
    public GridColumn Column { get; set; }
    public bool Cancel { get; set; }
}

public class GridCurrentCell
{
    public int ColumnIndex { get; set; } = -1;
    public bool IsEditing => Element is DataGridCell { IsEditing: true };
    /// <summary>The drawn DataGrid's cell (a plain element of its own while that cell is not drawn).</summary>
    public FrameworkElement Element { get; set; } = new ContentControl();
}

/// <summary>The grid's current cell, following the drawn grid's; BeginEdit and EndEdit edit that cell in the drawn grid.</summary>
public class CurrentCellManager(SfDataGrid grid)
{
    public GridCurrentCell CurrentCell { get; set; }
    public RowColumnIndex CurrentRowColumnIndex { get; set; } = new(-1, -1);

    public bool BeginEdit() => grid.BeginEditCurrentCell();

    public bool EndEdit(bool commitEdit = true) => grid.EndEditCurrentCell(commitEdit);
}

/// <summary>Commits or cancels the row being added through the add-new row.</summary>
public class GridAddNewRowController(SfDataGrid grid)
{
    public void CommitAddNew() => grid.View?.CommitEdit();
    public void CancelAddNew() => grid.CancelAddNew();
}

/// <summary>The model behind a grid: here only its add-new row controller.</summary>
public class GridModel(SfDataGrid grid)
{
    public GridAddNewRowController AddNewRowController { get; } = new(grid);
}

public class GridSelectionController(SfDataGrid grid)
{
    public CurrentCellManager CurrentCellManager { get; } = new(grid);
}

public class SfDataGrid : Control
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), new PropertyMetadata(null, OnItemsSourceChanged));
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(SfDataGrid),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).SelectionChanged?.Invoke(d, new GridSelectionChangedEventArgs())));
    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(SfDataGrid), new PropertyMetadata(-1));
    public static readonly DependencyProperty ColumnSizerProperty = DependencyProperty.Register(nameof(ColumnSizer), typeof(GridLengthUnitType), typeof(SfDataGrid));
    public static readonly DependencyProperty HeaderContextMenuProperty = DependencyProperty.Register(nameof(HeaderContextMenu), typeof(ContextMenu), typeof(SfDataGrid));
    public static readonly DependencyProperty RecordContextMenuProperty = DependencyProperty.Register(nameof(RecordContextMenu), typeof(ContextMenu), typeof(SfDataGrid));
    public static readonly DependencyProperty HeaderRowTrackBrushProperty = DependencyProperty.Register(nameof(HeaderRowTrackBrush), typeof(Brush), typeof(SfDataGrid));
    public static readonly DependencyProperty RowTrackBrushProperty = DependencyProperty.Register(nameof(RowTrackBrush), typeof(Brush), typeof(SfDataGrid));
    public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(SfDataGrid));

    public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public GridLengthUnitType ColumnSizer { get => (GridLengthUnitType)GetValue(ColumnSizerProperty); set => SetValue(ColumnSizerProperty, value); }
    public ContextMenu HeaderContextMenu { get => (ContextMenu)GetValue(HeaderContextMenuProperty); set => SetValue(HeaderContextMenuProperty, value); }
    public ContextMenu RecordContextMenu { get => (ContextMenu)GetValue(RecordContextMenuProperty); set => SetValue(RecordContextMenuProperty, value); }
    public Brush HeaderRowTrackBrush { get => (Brush)GetValue(HeaderRowTrackBrushProperty); set => SetValue(HeaderRowTrackBrushProperty, value); }
    public Brush RowTrackBrush { get => (Brush)GetValue(RowTrackBrushProperty); set => SetValue(RowTrackBrushProperty, value); }
    public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }

    private DataGrid _grid;

    static SfDataGrid() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SfDataGrid), new FrameworkPropertyMetadata(typeof(SfDataGrid)));

    public SfDataGrid()
    {
        Columns.CollectionChanged += (_, _) => ShowItems();
        SelectionController = new(this);
    }

    public Columns Columns { get; set; } = new();
    public ObservableCollection<object> SelectedItems { get; } = [];
    public CollectionViewAdv View { get; private set; }
    public GridSelectionController SelectionController { get; }

    public bool AutoGenerateColumns { get; set; } = true;
    public bool AllowDeleting { get; set; }
    public bool AllowDraggingRows { get; set; }
    public bool AllowFiltering { get; set; }
    public bool AllowSorting { get; set; } = true;
    public bool ShowRowHeader { get; set; }
    public UseDrawing UseDrawing { get; set; }
    public double RowHeight { get; set; } = 24;
    public double HeaderRowHeight { get; set; } = 24;
    public AddNewRowPosition AddNewRowPosition { get; set; }
    public EditTrigger EditTrigger { get; set; }
    public GridLinesVisibility GridLinesVisibility { get; set; }
    public NavigationMode NavigationMode { get; set; }
    public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Single;
    public GridSelectionUnit SelectionUnit { get; set; }
    public GridValidationMode RowValidationMode { get; set; }
    public ScrollAxisBehavior HorizontalScrollBehavior { get; set; }
    public ScrollAxisBehavior VerticalScrollBehavior { get; set; }
    public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Auto;

    public event EventHandler<AutoGeneratingColumnArgs> AutoGeneratingColumn;
    public event EventHandler<GridItemsSourceChangedEventArgs> ItemsSourceChanged;
    public event EventHandler<GridContextMenuEventArgs> GridContextMenuOpening;
    public event EventHandler<GridCellTappedEventArgs> CellTapped;
    public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;
    public event EventHandler<CurrentCellActivatingEventArgs> CurrentCellActivating;
    public event EventHandler<CurrentCellBeginEditEventArgs> CurrentCellBeginEdit;
    public event EventHandler<CurrentCellEndEditEventArgs> CurrentCellEndEdit;
    public event EventHandler<CurrentCellValidatingEventArgs> CurrentCellValidating;
    public event EventHandler<CurrentCellValueChangedEventArgs> CurrentCellValueChanged;
    public event EventHandler<GridCopyPasteEventArgs> GridCopyContent;
    public event EventHandler<GridCopyPasteEventArgs> GridPasteContent;
    public event EventHandler<RecordDeletingEventArgs> RecordDeleting;
    public event EventHandler<RecordDeletedEventArgs> RecordDeleted;
    public event EventHandler<RowValidatingEventArgs> RowValidating;

    public GridAddNewRowController GetAddNewRowController() => new(this);

    /// <summary>The template of the header row.</summary>
    public DataTemplate HeaderTemplate { get; set; }

    /// <summary>The grid's model, through which the add-new row is controlled.</summary>
    public GridModel GetGridModel() => new(this);

    /// <summary>
    /// True for the grid row of the add-new row: row 1 (below the header) when it is at the top,
    /// the row after the last record when it is at the bottom.
    /// </summary>
    public bool IsAddNewIndex(int rowIndex)
    {
        var recordCount = View?.Records.Count ?? 0;
        return AddNewRowPosition switch
        {
            AddNewRowPosition.Top or AddNewRowPosition.FixedTop => rowIndex == 1,
            AddNewRowPosition.Bottom => rowIndex == recordCount + 1,
            _ => false,
        };
    }

    /// <summary>Clears the selection; with exceptCurrentRow the current item stays selected.</summary>
    public void ClearSelections(bool exceptCurrentRow)
    {
        var current = SelectedItem;
        SelectedItems.Clear();
        if (exceptCurrentRow && current != null)
        {
            SelectedItems.Add(current);
            return;
        }

        SelectedItem = null;
        SelectedIndex = -1;
    }

    /// <summary>Sizes columns when drawn; the DataGrid this stand-in draws sizes its own, so there is nothing to refresh.</summary>
    public GridColumnSizer GridColumnSizer { get; } = new();

    /// <summary>Selects the records shown in the grid rows from startRowIndex to endRowIndex.</summary>
    public void SelectRows(int startRowIndex, int endRowIndex)
    {
        var records = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? [];
        SelectedItems.Clear();
        for (var row = startRowIndex; row <= endRowIndex; row++)
        {
            var index = GridIndexResolver.ResolveToRecordIndex(this, row);
            if (index >= 0 && index < records.Count) SelectedItems.Add(records[index]);
        }
    }

    /// <summary>Makes the drawn cell at rowColumnIndex (a record row, or the add-new row) the current cell.</summary>
    public void MoveCurrentCell(RowColumnIndex rowColumnIndex, bool scrollInView = true)
    {
        SelectionController.CurrentCellManager.CurrentRowColumnIndex = rowColumnIndex;
        var recordIndex = GridIndexResolver.ResolveToRecordIndex(this, rowColumnIndex.RowIndex);
        var record = recordIndex >= 0 && recordIndex < _grid?.Items.Count ? _grid.Items[recordIndex] : null;
        var column = _grid?.Columns.ElementAtOrDefault(GridIndexResolver.ResolveToGridVisibleColumnIndex(this, rowColumnIndex.ColumnIndex));
        if (record == null || column == null) return;
        _grid.CurrentCell = new DataGridCellInfo(record, column);
        if (scrollInView) _grid.ScrollIntoView(record, column);
    }

    internal bool BeginEditCurrentCell()
    {
        _grid?.UpdateLayout();
        return _grid?.BeginEdit() == true;
    }

    internal bool EndEditCurrentCell(bool commit)
        => _grid != null && (commit ? _grid.CommitEdit(DataGridEditingUnit.Cell, true) : _grid.CancelEdit(DataGridEditingUnit.Cell));

    /// <summary>The stand-in does not scroll its DataGrid to a cell.</summary>
    public void ScrollInView(RowColumnIndex rowColumnIndex) { }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _grid = GetTemplateChild("PART_DataGrid") as DataGrid;
        _grid?.AddHandler(MouseUpEvent, new MouseButtonEventHandler(OnGridMouseUp), true);
        if (_grid != null)
        {
            _grid.CurrentCellChanged += (_, _) => FollowCurrentCell();
            _grid.BeginningEdit += OnDrawnBeginningEdit;
            _grid.CellEditEnding += OnDrawnCellEditEnding;
            _grid.RowEditEnding += OnDrawnRowEditEnding;
            _grid.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnDrawnCheckBoxToggled));
            _grid.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnDrawnCheckBoxToggled));
            CommandManager.AddPreviewExecutedHandler(_grid, OnDrawnCommand);
        }

        ShowItems();
    }

    /// <summary>
    /// A left or right click on a drawn record cell or row header raises CellTapped with that cell (a GridCell over its
    /// record and column, or a GridRowHeaderCell) and the button. A right click on a record cell then raises
    /// GridContextMenuOpening and, unless that is handled, opens the record context menu on the record.
    /// </summary>
    private void OnGridMouseUp(object sender, MouseButtonEventArgs e)
    {
        var element = e.OriginalSource as DependencyObject;
        while (element != null && element is not (DataGridCell or DataGridRowHeader))
            element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        var record = (element as FrameworkElement)?.DataContext;
        var rowIndex = GridIndexResolver.ResolveToRowIndex(this, record);
        // The row header is the column before the first shown one.
        var shownIndex = element is DataGridCell dataGridCell ? _grid.Columns.IndexOf(dataGridCell.Column) : -1;
        var column = Columns.Where(c => !c.IsHidden).ElementAtOrDefault(shownIndex);
        var rowColumnIndex = new RowColumnIndex(rowIndex, shownIndex + GridIndexResolver.ResolveToStartColumnIndex(this));
        GridCell cell = element is DataGridRowHeader ? new GridRowHeaderCell { RowIndex = rowIndex }
            : column != null ? new GridCell { Column = column, ColumnBase = new GridColumnBase { RowIndex = rowIndex, ColumnIndex = rowColumnIndex.ColumnIndex, GridColumn = column } }
            : null;
        if (rowIndex < 0 || cell == null || e.ChangedButton is not (MouseButton.Left or MouseButton.Right)) return;
        cell.DataContext = record;
        // A right click, too, makes the clicked cell the current one.
        if (element is DataGridCell clicked) _grid.CurrentCell = new DataGridCellInfo(clicked);

        var opensMenu = e.ChangedButton == MouseButton.Right && cell is not GridRowHeaderCell && RecordContextMenu != null;
        // The menu gets its record first, so that a CellTapped handler may give it another DataContext.
        if (opensMenu) RecordContextMenu.DataContext = new GridRecordContextMenuInfo { Record = record };
        CellTapped?.Invoke(this, new GridCellTappedEventArgs { OriginalSender = cell, Column = column, RowColumnIndex = rowColumnIndex, ChangedButton = e.ChangedButton });
        if (!opensMenu) return;
        var args = new GridContextMenuEventArgs { ContextMenuType = ContextMenuType.RecordCell, RowColumnIndex = rowColumnIndex };
        GridContextMenuOpening?.Invoke(this, args);
        if (!args.Handled) RecordContextMenu.IsOpen = true;
    }

    /// <summary>The view's records follow the drawn grid's items: the committed ones, without a new row still being added.</summary>
    private void SyncView()
    {
        if (View == null) return;
        View.Refresh();
        if ((_grid?.Items as IEditableCollectionView)?.CurrentAddItem is { } adding) View.Records.RemoveAll(r => r.Data == adding);
    }

    /// <summary>The grid row of a drawn item: a record's row, or the add-new row for the new item placeholder and a new row being added.</summary>
    private int RowIndexOf(object item)
        => item == CollectionView.NewItemPlaceholder || (item != null && item == (_grid?.Items as IEditableCollectionView)?.CurrentAddItem)
            ? AddNewRowPosition is AddNewRowPosition.Top or AddNewRowPosition.FixedTop ? 1 : (View?.Records.Count ?? 0) + 1
            : GridIndexResolver.ResolveToRowIndex(this, item);

    private RowColumnIndex IndexOf(object item, DataGridColumn column)
        => new(RowIndexOf(item), _grid.Columns.IndexOf(column) + GridIndexResolver.ResolveToStartColumnIndex(this));

    private GridColumn ColumnOf(DataGridColumn column) => Columns.Where(c => !c.IsHidden).ElementAtOrDefault(_grid.Columns.IndexOf(column));

    private static DataGridCell CellOf(DependencyObject element)
    {
        // A cell's content not yet laid out has only its logical parent.
        while (element != null && element is not DataGridCell) element = (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        return element as DataGridCell;
    }

    /// <summary>The current cell manager follows the drawn grid's current cell.</summary>
    private void FollowCurrentCell()
    {
        SyncView();
        var manager = SelectionController.CurrentCellManager;
        var current = _grid.CurrentCell;
        manager.CurrentRowColumnIndex = current.IsValid ? IndexOf(current.Item, current.Column) : new RowColumnIndex(-1, -1);
        manager.CurrentCell = current.IsValid
            ? new GridCurrentCell { ColumnIndex = manager.CurrentRowColumnIndex.ColumnIndex, Element = CellOf(current.Column.GetCellContent(current.Item)) ?? new ContentControl() }
            : null;
    }

    /// <summary>A drawn cell is about to be edited: CurrentCellActivating (cancelled, the cell is not edited), then CurrentCellBeginEdit.</summary>
    private void OnDrawnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        SyncView();
        var index = IndexOf(e.Row.Item, e.Column);
        var activating = new CurrentCellActivatingEventArgs { CurrentRowColumnIndex = index };
        CurrentCellActivating?.Invoke(this, activating);
        e.Cancel = activating.Cancel;
        if (!e.Cancel) CurrentCellBeginEdit?.Invoke(this, new CurrentCellBeginEditEventArgs { RowColumnIndex = index });
    }

    /// <summary>
    /// A drawn cell's edit ends. A commit raises CurrentCellValidating with the typed and the record's value; not valid, the
    /// cell takes its old value back and the message shows, else the cell's bindings write the value to the record at once
    /// (the drawn grid would keep it until the row's edit ends). Once the drawn grid is done, CurrentCellValueChanged (when
    /// the record's value changed) and CurrentCellEndEdit follow.
    /// </summary>
    private void OnDrawnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        SyncView();
        var record = e.Row.Item;
        var index = IndexOf(record, e.Column);
        var column = ColumnOf(e.Column);
        var changed = false;
        if (e.EditAction == DataGridEditAction.Commit)
        {
            var oldValue = View?.GetPropertyAccessProvider().GetValue(record, column?.MappingName ?? "");
            var validating = new CurrentCellValidatingEventArgs
            {
                Column = column, RowData = record, OldValue = oldValue,
                NewValue = e.EditingElement switch { TextBox text => text.Text, CheckBox check => check.IsChecked, _ => oldValue },
            };
            CurrentCellValidating?.Invoke(this, validating);
            if (!validating.IsValid)
            {
                e.Cancel = true;
                _grid.CancelEdit(DataGridEditingUnit.Cell);
                if (!string.IsNullOrEmpty(validating.ErrorMessage)) MessageBox.Show(validating.ErrorMessage);
                return;
            }

            foreach (var expression in e.Row.BindingGroup?.BindingExpressions.ToList() ?? [])
            {
                if (expression.Target is Visual target && target.IsDescendantOf(e.EditingElement)) expression.UpdateSource();
            }

            changed = Convert.ToString(oldValue) != Convert.ToString(View?.GetPropertyAccessProvider().GetValue(record, column?.MappingName ?? ""));
        }

        Dispatcher.BeginInvoke(() =>
        {
            if (changed) CurrentCellValueChanged?.Invoke(this, new CurrentCellValueChangedEventArgs { RowColumnIndex = index, Column = column, Record = record });
            CurrentCellEndEdit?.Invoke(this, new CurrentCellEndEditEventArgs { RowColumnIndex = index });
        });
    }

    /// <summary>A tick in an edited check box cell is committed at once, as the grid's check box cells do.</summary>
    private void OnDrawnCheckBoxToggled(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is CheckBox check && CellOf(check) is { IsEditing: true, Column: DataGridCheckBoxColumn })
            Dispatcher.BeginInvoke(() => _grid.CommitEdit(DataGridEditingUnit.Row, true));
    }

    /// <summary>
    /// A drawn row's edit is committed: RowValidating; not valid, the row stays in edit. A handler that ended the row's edit
    /// itself (cancelling a new row) leaves nothing to commit.
    /// </summary>
    private void OnDrawnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit) return;
        SyncView();
        var args = new RowValidatingEventArgs { RowData = e.Row.Item, RowIndex = RowIndexOf(e.Row.Item) };
        RowValidating?.Invoke(this, args);
        e.Cancel = !args.IsValid || _grid.Items is IEditableCollectionView { IsAddingNew: false, IsEditingItem: false };
    }

    /// <summary>
    /// Ctrl+C on the drawn grid raises GridCopyContent (handled, the drawn grid copies nothing). Delete raises RecordDeleting
    /// with the selected records; unless cancelled, the records it hands back leave the source and RecordDeleted follows.
    /// </summary>
    private void OnDrawnCommand(object sender, ExecutedRoutedEventArgs e)
    {
        if (e.OriginalSource is TextBoxBase) return;
        if (e.Command == ApplicationCommands.Copy)
        {
            var copy = new GridCopyPasteEventArgs();
            GridCopyContent?.Invoke(this, copy);
            e.Handled = copy.Handled;
        }

        if (e.Command != DataGrid.DeleteCommand) return;
        e.Handled = true;
        var deleting = new RecordDeletingEventArgs { Items = _grid.SelectedItems.Cast<object>().Where(item => item != CollectionView.NewItemPlaceholder).ToList() };
        RecordDeleting?.Invoke(this, deleting);
        if (deleting.Cancel) return;
        var items = (IEditableCollectionView)_grid.Items;
        if (items.IsAddingNew || items.IsEditingItem) _grid.CancelEdit(DataGridEditingUnit.Row);
        foreach (var item in deleting.Items.Where(_grid.Items.Contains).ToList()) items.Remove(item);
        RecordDeleted?.Invoke(this, new RecordDeletedEventArgs());
    }

    /// <summary>Cancels the drawn grid's pending new row: its edit ends and the new item leaves the source again.</summary>
    internal void CancelAddNew()
    {
        if (_grid?.Items is IEditableCollectionView { IsAddingNew: true }) _grid.CancelEdit(DataGridEditingUnit.Row);
    }

    /// <summary>Hands the items and the columns (each bound to its MappingName, headed by its or the grid's header template)
    /// to the template's DataGrid.</summary>
    private void ShowItems()
    {
        if (_grid == null) return;
        _grid.AutoGenerateColumns = false;
        _grid.Columns.Clear();
        foreach (var column in Columns.Where(c => !c.IsHidden))
        {
            DataGridColumn shown = column switch
            {
                GridTemplateColumn template => new DataGridTemplateColumn { CellTemplate = template.CellTemplate, CellEditingTemplate = template.EditTemplate },
                GridCheckBoxColumn => new DataGridCheckBoxColumn { Binding = column.DisplayBinding ?? new Binding(column.MappingName) },
                _ => new DataGridTextColumn { Binding = column.DisplayBinding ?? new Binding(column.MappingName) },
            };
            shown.Header = new GridHeaderCellControl(column, HeaderTemplate);
            shown.IsReadOnly = column.IsReadOnly || !column.AllowEditing;
            _grid.Columns.Add(shown);
            // A column's own AllowEditing, where set, outweighs the grid's.
            if (column.ReadLocalValue(GridColumn.AllowEditingProperty) == DependencyProperty.UnsetValue) shown.IsReadOnly |= !AllowEditing;
        }
        _grid.CanUserAddRows = AddNewRowPosition != AddNewRowPosition.None;
        _grid.CanUserDeleteRows = AllowDeleting;
        _grid.ItemsSource = ItemsSource as IEnumerable ?? (ItemsSource as IListSource)?.GetList();
        _grid.AutoGenerateColumns = AutoGenerateColumns && Columns.Count == 0;
        // The drawn grid's own columns follow the grid's AllowEditing.
        _grid.IsReadOnly = !AllowEditing && _grid.AutoGenerateColumns;
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var grid = (SfDataGrid)d;
        grid.View = (e.NewValue as IEnumerable ?? (e.NewValue as IListSource)?.GetList()) is { } items ? new CollectionViewAdv(items) : null;
        if (grid.AutoGenerateColumns) grid.GenerateColumns();
        grid.ShowItems();
        grid.ItemsSourceChanged?.Invoke(grid, new GridItemsSourceChangedEventArgs { OldItemsSource = e.OldValue, NewItemsSource = e.NewValue });
    }

    /// <summary>One column per column of a DataTable/DataView source (a check box column for a bool column, else a text
    /// column), offered to AutoGeneratingColumn.</summary>
    private void GenerateColumns()
    {
        Columns.Clear();
        var table = ItemsSource as System.Data.DataTable ?? (ItemsSource as System.Data.DataView)?.Table;
        if (table == null) return;
        foreach (System.Data.DataColumn dataColumn in table.Columns)
        {
            GridColumn column = dataColumn.DataType == typeof(bool) ? new GridCheckBoxColumn() : new GridTextColumn();
            column.MappingName = column.HeaderText = dataColumn.ColumnName;
            var args = new AutoGeneratingColumnArgs(column);
            AutoGeneratingColumn?.Invoke(this, args);
            if (!args.Cancel && args.Column != null) Columns.Add(args.Column);
        }
    }
}

public class GridSelectionChangedEventArgs : EventArgs
{
}

public class CurrentCellActivatingEventArgs : EventArgs
{
    public RowColumnIndex CurrentRowColumnIndex { get; init; }
    public bool Cancel { get; set; }
}

public class CurrentCellBeginEditEventArgs : EventArgs
{
    public RowColumnIndex RowColumnIndex { get; init; }
}

public class CurrentCellEndEditEventArgs : EventArgs
{
    public RowColumnIndex RowColumnIndex { get; init; }
}

public class CurrentCellValidatingEventArgs : EventArgs
{
    public GridColumn Column { get; init; }
    public object NewValue { get; set; }
    public object OldValue { get; init; }
    public object RowData { get; init; }
    public bool IsValid { get; set; } = true;
    public string ErrorMessage { get; set; }
}

public class CurrentCellValueChangedEventArgs : EventArgs
{
    public RowColumnIndex RowColumnIndex { get; init; }
    public GridColumn Column { get; init; }
    public object Record { get; init; }
}

public class GridCopyPasteEventArgs : EventArgs
{
    public bool Handled { get; set; }
}

public class RecordDeletingEventArgs : EventArgs
{
    public bool Cancel { get; set; }
    /// <summary>The records to delete; a handler may hand back another list to delete only those.</summary>
    public IList<object> Items { get; set; } = new List<object>();
}

public class RecordDeletedEventArgs : EventArgs
{
}

public class RowValidatingEventArgs : EventArgs
{
    public object RowData { get; init; }
    public int RowIndex { get; init; }
    public bool IsValid { get; set; } = true;
}

public class GridColumnSizer
{
    public void Refresh() { }
}

/// <summary>Grid rows count the header row first; grid columns count the row header first when shown.</summary>
public static class GridIndexResolver
{
    public static int ResolveToRecordIndex(SfDataGrid grid, int rowIndex) => rowIndex - 1 - (grid.AddNewRowPosition is AddNewRowPosition.Top or AddNewRowPosition.FixedTop ? 1 : 0);

    /// <summary>The place of a grid column among the shown columns (the row header not counted).</summary>
    public static int ResolveToGridVisibleColumnIndex(SfDataGrid grid, int columnIndex) => columnIndex - ResolveToStartColumnIndex(grid);

    /// <summary>The grid row of a record (the inverse of ResolveToRecordIndex); -1 when the record is not in the view.</summary>
    public static int ResolveToRowIndex(SfDataGrid grid, object record)
    {
        var index = grid.View?.Records.FindIndex(r => Equals(r.Data, record)) ?? -1;
        return index < 0 ? -1 : index + 1 + (grid.AddNewRowPosition is AddNewRowPosition.Top or AddNewRowPosition.FixedTop ? 1 : 0);
    }

    /// <summary>The first grid column after the row header.</summary>
    public static int ResolveToStartColumnIndex(SfDataGrid grid) => grid.ShowRowHeader ? 1 : 0;
}

public static class GridHelper
{
    public static GridAddNewRowController GetAddNewRowController(SfDataGrid grid) => grid.GetAddNewRowController();
}
