/*
 * Wraps an inner SfDataGrid as a data preview. The grid shows either the value bound to
 * ItemsSource or the LastPreviewData table of an attached InfoHelper, and it turns context-menu
 * choices on column headers, row headers and cells into query applied steps. Data comes in through
 * OnItemsSourceChanged or an InfoHelper PropertyChanged, and both lead to UpdateGridSource, which
 * rebinds the grid, rebuilds the menus through ApplyContextMenus and keeps a copy of the table in
 * _cachedDataTable. Clicks fill the menu DataContext, OnContextMenuItemClick builds a step and
 * hands it to an enclosing or new EditQueryDialog, and the type combobox converts one column in
 * place using the cached copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Syncfusion.UI.Xaml.Grid;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Obdenix.Designer.Controls
{
    internal partial class PbDataGrid
    {
        /// <summary>
        /// Copy of the preview table taken just before the grid is rebound. Column types are read
        /// from it when ItemsSource is not a DataView. DatatypeCombobox_SelectionChanged reads
        /// original cell values from it, because that method rewrites columns of the live table.
        /// </summary>
        private DataTable _cachedDataTable;

        #region Propertyies

        private ElementInfoHelperBase _infoHelper;

        /// <summary>
        /// Swaps the PropertyChanged subscription from the old helper to the new one, so only one
        /// helper drives the grid at a time. Any property change on it, whatever its name, reloads
        /// the grid through UpdateGridSource. Setting null only unsubscribes and leaves the current
        /// rows on screen.
        /// </summary>
        public ElementInfoHelperBase InfoHelper
        {
            get { return _infoHelper; }
            set
            {
                if (_infoHelper != null)
                {
                    InfoHelper.PropertyChanged -= LastPreviewDataChanged;
                }

                _infoHelper = value;

                if (value == null)
                {
                    return;
                }

                InfoHelper.PropertyChanged += LastPreviewDataChanged;
            }
        }

        /// <summary>
        /// Setting a value routes through OnItemsSourceChanged to UpdateGridSource(newValue). A
        /// null value makes UpdateGridSource fall through to the InfoHelper path: it reloads from
        /// LastPreviewData when that exists, and otherwise the grid keeps its old rows.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(PbDataGrid),
                new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PbDataGrid)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
        }

        /// <summary>
        /// Virtual hook so derived grids can change how a new source is loaded; the base version
        /// passes the value straight on as a static source.
        /// </summary>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            UpdateGridSource(newValue);
        }

        /// <summary>
        /// Defaults to null, and the constructor replaces a null with a localized resource text.
        /// </summary>
        public static readonly DependencyProperty EmptyStateTextProperty =
            DependencyProperty.Register("EmptyStateText", typeof(string), typeof(PbDataGrid), new PropertyMetadata(null));

        public string EmptyStateText
        {
            get { return (string)GetValue(EmptyStateTextProperty); }
            set { SetValue(EmptyStateTextProperty, value); }
        }

        /// <summary>
        /// Default image is the add-data-source empty-state picture; any pack-relative path string
        /// may replace it.
        /// </summary>
        public static readonly DependencyProperty EmptyImageSourceProperty =
            DependencyProperty.Register("EmptyImageSource", typeof(string), typeof(PbDataGrid), new FrameworkPropertyMetadata("/Resources/Images/EmptyState/EmptyState_AddDataSource.png"));

        public string EmptyImageSource
        {
            get { return (string)GetValue(EmptyImageSourceProperty); }
            set { SetValue(EmptyImageSourceProperty, value); }
        }

        public static readonly DependencyProperty FirstActionButtonTextProperty =
            DependencyProperty.Register("FirstActionButtonText", typeof(string), typeof(PbDataGrid),
                new PropertyMetadata(null));

        public string FirstActionButtonText
        {
            get { return (string)GetValue(FirstActionButtonTextProperty); }
            set { SetValue(FirstActionButtonTextProperty, value); }
        }

        /// <summary>
        /// Collapsed by default, so the empty-state action button stays hidden until a caller sets
        /// it to Visible.
        /// </summary>
        public static readonly DependencyProperty FirstActionButtonVisibilityProperty =
            DependencyProperty.Register("FirstActionButtonVisibility", typeof(Visibility), typeof(PbDataGrid), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility FirstActionButtonVisibility
        {
            get { return (Visibility)GetValue(FirstActionButtonVisibilityProperty); }
            set { SetValue(FirstActionButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Bubbling routed event, so handlers on this control or on any ancestor receive the
        /// action-button click.
        /// </summary>
        public static readonly RoutedEvent FirstActionButtonClickProperty = EventManager.RegisterRoutedEvent("FirstActionButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PbDataGrid));

        public event RoutedEventHandler FirstActionButtonClick
        {
            add { AddHandler(FirstActionButtonClickProperty, value); }
            remove { RemoveHandler(FirstActionButtonClickProperty, value); }
        }

        /// <summary>
        /// Raises the event from the clicked element, so it bubbles up through this control to
        /// handlers attached with FirstActionButtonClick.
        /// </summary>
        private void FirstActionButton_Click(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).RaiseEvent(new RoutedEventArgs(FirstActionButtonClickProperty));
        }

        /// <summary>
        /// Has no change callback; UpdateSizeOfColumns writes Star or None here as the column count
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ColumnSizerProperty =
            DependencyProperty.Register("ColumnSizer", typeof(GridLengthUnitType), typeof(PbDataGrid),
                new PropertyMetadata(GridLengthUnitType.None));

        public GridLengthUnitType ColumnSizer
        {
            get { return (GridLengthUnitType)GetValue(ColumnSizerProperty); }
            set { SetValue(ColumnSizerProperty, value); }
        }

        /// <summary>
        /// Each change restyles the header through StyleDataGridHeader, switching between the
        /// editing and the plain header template and height.
        /// </summary>
        public static readonly DependencyProperty AllowEditingProperty =
            DependencyProperty.Register("AllowEditing", typeof(bool), typeof(PbDataGrid),
                new FrameworkPropertyMetadata(false, AllowEditingPropertyChangedCallback));

        public bool AllowEditing
        {
            get { return (bool)GetValue(AllowEditingProperty); }
            set { SetValue(AllowEditingProperty, value); }
        }

        /// <summary>
        /// Each change swaps the inner grid's style through StyleDataGridHideRowIndex. The callback
        /// runs only when the value differs from the previous one.
        /// </summary>
        public static readonly DependencyProperty HideRowIndexProperty =
            DependencyProperty.Register("HideRowIndex", typeof(bool), typeof(PbDataGrid),
                new FrameworkPropertyMetadata(false, HideRowIndexPropertyChangedCallback));

        public bool HideRowIndex
        {
            get { return (bool)GetValue(HideRowIndexProperty); }
            set { SetValue(HideRowIndexProperty, value); }
        }

        private static void HideRowIndexPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pbdg = (PbDataGrid)d;

            if (pbdg is not null)
            {
                pbdg.StyleDataGridHideRowIndex();
            }
        }

        private static void AllowEditingPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pbdg = (PbDataGrid)d;

            if (pbdg is not null)
            {
                pbdg.StyleDataGridHeader();
            }
        }

        /// <summary>
        /// Only a change to true has an effect: ChangeGridProperties sets the grid's drawing mode
        /// to Default and does nothing on false.
        /// </summary>
        public static readonly DependencyProperty UseDrawingProperty =
            DependencyProperty.Register("UseDrawing", typeof(bool), typeof(PbDataGrid),
                new FrameworkPropertyMetadata(false, UseDrawingPropertyChangedCallback));

        public bool UseDrawing
        {
            get { return (bool)GetValue(UseDrawingProperty); }
            set { SetValue(UseDrawingProperty, value); }
        }

        private static void UseDrawingPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pbdg = (PbDataGrid)d;

            if (pbdg is not null)
            {
                pbdg.ChangeGridProperties();
            }
        }

        /// <summary>
        /// When false, AddRecordContextmenuItems and GenerateHeaderContextMenu leave the menus'
        /// items untouched, so callers can supply their own items.
        /// </summary>
        public static readonly DependencyProperty UseDefaultContextMenusProperty =
            DependencyProperty.Register("UseDefaultContextMenus", typeof(bool), typeof(PbDataGrid),
                new FrameworkPropertyMetadata(true, UseDefaultContextMenusPropertyChangedCallback));

        public bool UseDefaultContextMenus
        {
            get { return (bool)GetValue(UseDefaultContextMenusProperty); }
            set { SetValue(UseDefaultContextMenusProperty, value); }
        }

        private static void UseDefaultContextMenusPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            _ = (PbDataGrid)d;
        }

        /// <summary>
        /// Threshold for stretching columns. With the default of 3, a source with 1 to 3 columns
        /// gets ColumnSizer Star and one with 4 or more gets None.
        /// </summary>
        public static readonly DependencyProperty MinStretchedNumberOfColumnsProperty =
            DependencyProperty.Register("MinStretchedNumberOfColumns", typeof(int), typeof(PbDataGrid),
                new PropertyMetadata(3, MinStretchedNumberOfColumnsPropertyChanged));

        public int MinStretchedNumberOfColumns
        {
            get { return (int)GetValue(MinStretchedNumberOfColumnsProperty); }
            set { SetValue(MinStretchedNumberOfColumnsProperty, value); }
        }

        private static void MinStretchedNumberOfColumnsPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((PbDataGrid)d).OnMinStretchedNumberOfColumnsChanged();
        }

        /// <summary>
        /// Recomputes the sizing mode at once, so a new threshold takes effect without a reload.
        /// </summary>
        protected virtual void OnMinStretchedNumberOfColumnsChanged()
        {
            UpdateSizeOfColumns();
        }
        
        /// <summary>
        /// ApplyContextMenus replaces this with a fresh ContextMenu and fills it with the default
        /// record items on each data load.
        /// </summary>
        public static readonly DependencyProperty RecordContextMenuProperty =
            DependencyProperty.Register("RecordContextMenu", typeof(ContextMenu), typeof(PbDataGrid),
                new PropertyMetadata(null));

        public ContextMenu RecordContextMenu
        {
            get { return (ContextMenu)GetValue(RecordContextMenuProperty); }
            set { SetValue(RecordContextMenuProperty, value); }
        }
        
        /// <summary>
        /// ApplyContextMenus replaces this with an empty ContextMenu; its items are built only when
        /// a header is clicked.
        /// </summary>
        public static readonly DependencyProperty HeaderContextMenuProperty =
            DependencyProperty.Register("HeaderContextMenu", typeof(ContextMenu), typeof(PbDataGrid),
                new PropertyMetadata(null));

        public ContextMenu HeaderContextMenu
        {
            get { return (ContextMenu)GetValue(HeaderContextMenuProperty); }
            set { SetValue(HeaderContextMenuProperty, value); }
        }
        
        public static readonly DependencyProperty RowHeaderContextMenuProperty =
            DependencyProperty.Register("RowHeaderContextMenu", typeof(ContextMenu), typeof(PbDataGrid),
                new PropertyMetadata(null));

        public ContextMenu RowHeaderContextMenu
        {
            get { return (ContextMenu)GetValue(RowHeaderContextMenuProperty); }
            set { SetValue(RowHeaderContextMenuProperty, value); }
        }

        /// <summary>
        /// True when the grid shows neither a DataView nor a named InfoHelper source that has
        /// preview data. While it is true, every default menu item is created disabled and a
        /// disabled header item heads each menu.
        /// </summary>
        private bool IsDataSourceNew { get; set; }

        #endregion

        /// <summary>Whether the inner grid refuses edits (it then takes no editing).</summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(PbDataGrid),
            new PropertyMetadata(false, (d, e) => { if (((PbDataGrid)d).DataGrid is SfDataGrid grid && (bool)e.NewValue) grid.AllowEditing = false; }));

        /// <summary>
        /// The callback acts only on true, where it turns off editing on the inner grid. Setting
        /// false again does not turn editing back on.
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>The template of the inner grid's header row.</summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(PbDataGrid),
            new PropertyMetadata(null, (d, e) => { if (((PbDataGrid)d).DataGrid is SfDataGrid grid) grid.HeaderTemplate = (DataTemplate)e.NewValue; }));

        /// <summary>
        /// StyleDataGridHeader also writes the inner grid's HeaderTemplate, so whichever runs last
        /// decides the header. The constructor and every AllowEditing change run
        /// StyleDataGridHeader.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>The inner grid's AutoGeneratingColumn, raised for each column it generates.</summary>
        public event EventHandler<AutoGeneratingColumnArgs> AutoGeneratingColumn
        {
            // Handlers attached here go directly on the inner grid, next to
            // DataGrid_AutoGeneratingColumn, which the constructor registers.
            add => DataGrid.AutoGeneratingColumn += value;
            remove => DataGrid.AutoGeneratingColumn -= value;
        }

        /// <summary>
        /// Sets this control as its own DataContext, so bindings inside its markup resolve against
        /// the properties declared here.
        /// </summary>
        public PbDataGrid()
        {
            InitializeComponent();

            DataContext = this;
            // The ??= operator keeps any text already present after InitializeComponent and fills
            // only a null with the resource string.
            EmptyStateText ??= ResourcesHelper.GetValue("_General_SelectTheDesiredDataSourceAndDefineWhichRangeYouWantToUse_Yo");
            FirstActionButtonText ??= ResourcesHelper.GetValue("_General_LoadData");
            ColumnSizer = GridLengthUnitType.None;
            // Turns on column generation, so each column of the source goes through
            // DataGrid_AutoGeneratingColumn and is rebuilt as a text column.
            DataGrid.AutoGenerateColumns = true;
            DataGrid.AutoGeneratingColumn += DataGrid_AutoGeneratingColumn;
            DataGrid.ItemsSourceChanged += DataGridOnItemsSourceChanged;
            DataGrid.GridContextMenuOpening += DataGridOnGridContextMenuOpening;
            DataGrid.CellTapped += DataGridOnCellTapped;

            // AllowEditing still has its default false at this point, and its callback never fires
            // for a default, so the plain header template and height are applied here explicitly.
            if (!AllowEditing)
            {
                StyleDataGridHeader();
            }
        }

        /// <summary>
        /// Handles a click inside a header cell. It walks up from the clicked element to its
        /// GridHeaderCellControl, stores the cell and its column in the header menu's DataContext
        /// for OnContextMenuItemClick, and rebuilds the items for that column's type. The menu
        /// opens from here only for the left button. It does nothing when the click is outside a
        /// header cell or when the grid has no header menu.
        /// </summary>
        private void OnHeaderControlClick(object sender, MouseButtonEventArgs e)
        {
            if(sender is not FrameworkElement frameworkElement)
            {
                return;
            }

            var headerControl = UIHelpers.TryFindParent<GridHeaderCellControl>(frameworkElement);

            if(headerControl == null || DataGrid.HeaderContextMenu == null)
            {
                return;
            }
            
            DataGrid.HeaderContextMenu.DataContext = new GridColumnContextMenuInfoExt { GridCell = headerControl, Column = headerControl.Column };
            GenerateHeaderContextMenu(headerControl);

            if (DataGrid.HeaderContextMenu != null && e.ChangedButton == MouseButton.Left)
            {
                DataGrid.HeaderContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Rebuilds the header menu for one column, choosing its items by the column's data type.
        /// The grid column's position is used as an index into the table's columns, so grid and
        /// table column order must match.
        /// </summary>
        private void GenerateHeaderContextMenu(GridHeaderCellControl headerControl)
        {
            var columnIndex = DataGrid.Columns.IndexOf(headerControl.Column);
            // When no InfoHelper is attached this yields null, and the ??= falls back to the table
            // behind a DataView ItemsSource.
            var column = InfoHelper?.LastPreviewData.DataTable.Columns[columnIndex];
            column ??= (ItemsSource as DataView).Table.Columns[columnIndex];
            
            if (column == null)
            {
                return;
            }

            if (UseDefaultContextMenus)
            {
                var menu = DataGrid.HeaderContextMenu;
                // Clearing first stops items from piling up across repeated clicks. For a type
                // outside the switch, the default branch returns with the menu left empty, or
                // holding only the disabled header when IsDataSourceNew.
                menu.Items.Clear();
                AddDisabledHeader(menu);
                var type = column.DataType.Name;
                // Double is shown as Number, the same name the type dialog and
                // DatatypeCombobox_SelectionChanged use. Other numeric types such as Int32 keep
                // their own name and get no items.
                type = type == "Double" ? "Number" : type;

                switch (type)
                {
                    case "Number":
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("_General_UpdateColumn"),
                            "pb_icon_update", "UpdateColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_RenameColumn"), "pb_icon_rename",
                            "RenameColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_ChangeType"),
                            "pb_icon_change_datatype", "ChangeDataType"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_Count"), "pb_icon_aggregate",
                            "CountColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_Sum"), "pb_icon_aggregate",
                            "SumColumn"));
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("_General_RemoveColumn"), "pb_icon_bin",
                            "DeleteColumn"));
                        menu.Items.Add(new Separator());
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_SortAsc"),
                            "pb_icon_sort", "SortColumnAscending"));
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_SortDesc"),
                            "pb_icon_sort", "SortColumnDescending"));
                        break;
                    case "Boolean":
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FilterTrue"),
                            "pb_icon_filter", "FilterTrue"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FilterFalse"), "pb_icon_filter",
                            "FilterFalse"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_RenameColumn"), "pb_icon_rename",
                            "RenameColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_ChangeType"),
                            "pb_icon_change_datatype", "ChangeDataType"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_Count"), "pb_icon_aggregate",
                            "CountColumn"));
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("_General_RemoveColumn"), "pb_icon_bin",
                            "DeleteColumn"));
                        break;
                    case "String":
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("_General_UpdateColumn"), "pb_icon_update",
                            "UpdateColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_RenameColumn"), "pb_icon_rename",
                            "RenameColumn"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_ChangeType"),
                            "pb_icon_change_datatype", "ChangeDataType"));
                        menu.Items.Add(CreateContextMenuItem(
                            ResourcesHelper.GetValue("PbDataGrid_ContextMenu_Count"), "pb_icon_aggregate",
                            "CountColumn"));
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("_General_RemoveColumn"), "pb_icon_bin",
                            "DeleteColumn"));
                        menu.Items.Add(new Separator());
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_SortAsc"),
                            "pb_icon_sort", "SortColumnAscending"));
                        menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_SortDesc"),
                            "pb_icon_sort", "SortColumnDescending"));
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Record taps store the tapped cell, its column and its row/column index in the record
        /// menu's DataContext, then rebuild the items. The menu opens from here only for a
        /// left-button tap, and nothing happens when the grid has no record menu.
        /// </summary>
        private void DataGridOnCellTapped(object sender, GridCellTappedEventArgs e)
        {
            if (DataGrid.RecordContextMenu == null)
            {
                return;
            }

            DataGrid.RecordContextMenu.DataContext = new GridColumnContextMenuInfoExt { GridCell = e.OriginalSender as GridCell, Column = e.Column as GridColumn, RowColumnIndex = e.RowColumnIndex };
            AddRecordContextmenuItems(DataGrid.RecordContextMenu);

            if (DataGrid.RecordContextMenu != null && e.ChangedButton == MouseButton.Left)
            {
                DataGrid.RecordContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Computes IsDataSourceNew before any item is created, because CreateContextMenuItem and
        /// AddDisabledHeader read it. Swapping the order would build the menus with the previous
        /// load's enabled state. When ItemsSource is not a DataView, this reads InfoHelper, which
        /// must then be set.
        /// </summary>
        private void ApplyContextMenus()
        {
            this.IsDataSourceNew = this.ItemsSource is not DataView &&
                                   (InfoHelper.DataSourceName.IsNullOrEmpty() ||
                                    InfoHelper.LastPreviewData == null);

            RecordContextMenu = new ContextMenu();
            AddRecordContextmenuItems(RecordContextMenu);
            HeaderContextMenu = new ContextMenu();
        }

        /// <summary>
        /// The Tag strings given here (Include, Exclude, FromTopToSelected, RangeSelected,
        /// FromSelectedToBottom, CopyToClipboard) are the keys OnContextMenuItemClick switches on,
        /// so a renamed tag stops its item from doing anything.
        /// </summary>
        private void AddRecordContextmenuItems(ContextMenu menu)
        {
            if (UseDefaultContextMenus)
            {
                menu.Items.Clear();
                AddDisabledHeader(menu);

                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FilterForRowsContaining"),
                    "pb_icon_filter_include", "Include"));
                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FilterForRowsNotContaining"),
                    "pb_icon_filter_exclude", "Exclude"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FromTopToSelected"),
                    "pb_icon_row_top", "FromTopToSelected"));
                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_RangeSelected"),
                    "pb_icon_row_range", "RangeSelected"));
                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_FromSelectedToBottom"),
                    "pb_icon_row_bottom", "FromSelectedToBottom"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateContextMenuItem(ResourcesHelper.GetValue("PbDataGrid_ContextMenu_CopyToClipboard"),
                    "pb_icon_copy", "CopyToClipboard"));
            }
        }

        /// <summary>
        /// Adds the disabled header item and a separator only for a new data source. For an
        /// existing source the menu starts directly with the action items. FindResource throws when
        /// the template resource cannot be found.
        /// </summary>
        private void AddDisabledHeader(ContextMenu menu)
        {
            if (!IsDataSourceNew)
            {
                return;
            }

            var items = menu.Items;
            //Header
            items.Add(new MenuItem
            { Template = FindResource("DisabledMenuHeaderControlTemplate") as ControlTemplate });
            menu.Items.Add(new Separator());
        }

        /// <summary>
        /// The Tag drives dispatch in OnContextMenuItemClick and also forms the automation id. For
        /// example, tag SumColumn gives PbDataGrid_MenuItem_SumColumn. Items are enabled only when
        /// IsDataSourceNew is false.
        /// </summary>
        private MenuItem CreateContextMenuItem(string header, string icon, string tag)
        {
            var item = new MenuItem
            {
                Header = header,
                Icon = icon,
                Tag = tag,
                IsEnabled = !this.IsDataSourceNew
            };

            AutomationProperties.SetAutomationId(item,"PbDataGrid_MenuItem_" + tag);

            //Handlers
            item.Click += OnContextMenuItemClick;

            return item;
        }

        /// <summary>
        /// Quotes a value as a single-quoted script string. Backslashes are doubled first, so the
        /// backslashes added by the later replacements are not doubled again. For example, it's
        /// becomes 'it\'s', a line break becomes \n, and null becomes ''.
        /// </summary>
        private static string ToScriptStringLiteral(object value)
        {
            var text = value?.ToString() ?? string.Empty;

            return "'" + text.Replace("\\", "\\\\")
                .Replace("'", "\\'")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n") + "'";
        }

        /// <summary>
        /// The menu work runs as a local function passed to TryRun, so every path below ends in
        /// that one call.
        /// </summary>
        private void OnContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(ContextMenuProcess);
            return;

            // Decides the step from two things: the kind of element the menu was opened on (row
            // header, record cell or column header) and the clicked item's Tag. It then hands the
            // step to the query editor. Each switch has no default case, so an unknown tag leaves
            // newAppliedStep null and nothing is added.
            void ContextMenuProcess()
            {
                var clickedItem = sender as MenuItem;
                var menuItemTag = clickedItem?.Tag as string ?? string.Empty;
                var parent = clickedItem?.Parent as ContextMenu;
                var context = parent?.DataContext as GridColumnContextMenuInfoExt;
                // The menu's own PlacementTarget is used first. When it is null, the code uses the
                // cell stored in the DataContext by the tap or header handler, which open the menu
                // by setting IsOpen.
                var placementTarget = parent?.PlacementTarget ?? context?.GridCell;

                // Set only for UpdateColumn, which must open the step editor for the user to fill
                // in, instead of adding the step at once.
                bool stepUpdateNeeded = false;
                QueryListElementAppliedStepInfo newAppliedStep = null;

                if (placementTarget is GridRowHeaderCell rowHeaderCell)
                {
                    // Converts the grid row index, which counts header rows, into a zero-based
                    // record index. Clicking the third record gives 2, so FromTopToSelected keeps
                    // 3 rows. With 10 records, FromSelectedToBottom keeps 10 - 2 = 8, which
                    // includes the clicked row.
                    var clickedRowNr = GridIndexResolver.ResolveToRecordIndex(DataGrid, rowHeaderCell.RowIndex);

                    switch (menuItemTag)
                    {
                        case "FromTopToSelected":
                            newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                            {
                                Range = DataflowRangeDirection.Top,
                                RowCount = clickedRowNr + 1
                            };
                            break;

                        case "RangeSelected":
                            var takeRowRangeDialog = new AppliedStepRowRangeDialog
                            {
                                Owner = MainWindow.Current
                            };

                            // A cancelled dialog leaves newAppliedStep null, so nothing is added.
                            // On OK the range starts at the clicked record and takes the number of
                            // rows the dialog returns.
                            if (takeRowRangeDialog.ShowDialog() == true)
                            {
                                newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                                {
                                    Range = DataflowRangeDirection.Range,
                                    StartingIndex = clickedRowNr,
                                    RowCount = takeRowRangeDialog.RowCount
                                };

                                break;
                            }

                            break;

                        case "FromSelectedToBottom":
                            newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                            {
                                Range = DataflowRangeDirection.Last,
                                RowCount = (DataGrid.View.Records.Count - clickedRowNr)
                            };
                            break;
                    }

                    // Marks the menu click as handled, so the routed Click event stops here and
                    // does not bubble on.
                    e.Handled = true;
                }
                else if (placementTarget is GridCell cell)
                {
                    // ColumnBase carries both indices of the clicked cell. The visible column
                    // index picks the column type from the table, and MappingName keys both the
                    // value lookup and the generated script.
                    var dataColumn = cell.ColumnBase;
                    var clickedColNr = GridIndexResolver.ResolveToGridVisibleColumnIndex(DataGrid, dataColumn.ColumnIndex);
                    var clickedRowNr = GridIndexResolver.ResolveToRecordIndex(DataGrid, dataColumn.RowIndex);
                    var columnKey = dataColumn.GridColumn.MappingName;

                    var itemProperties = DataGrid.View.GetPropertyAccessProvider();
                    // Reads the record at its position in the grid's view, so the value matches
                    // what the user sees after any sorting in the grid.
                    var rowObject = DataGrid.View.Records[clickedRowNr].Data;
                    var columnValue = itemProperties.GetValue(rowObject, columnKey);

                    // Takes the column type from the DataView's table or from the cached copy. It
                    // is null when neither is available, and the value is then treated like a
                    // non-string, non-bool value.
                    var columnType = ItemsSource is DataView
                        ? (ItemsSource as DataView).Table.Columns[clickedColNr].DataType
                        : _cachedDataTable?.Columns[clickedColNr].DataType;

                    switch (menuItemTag)
                    {
                        case "Include":
                            // Strings go into the script quoted and escaped, booleans are
                            // lowercased, and other values are interpolated as they are. For
                            // example, a Name value of O'Neil gives the script return item.Name ==
                            // 'O\'Neil', and a True flag gives return item.Flag == true.
                            // DataFilter gets the raw, unquoted text.
                            object dataValue = columnType == typeof(string) ? ToScriptStringLiteral(columnValue) : columnValue;

                            if (columnType == typeof(bool))
                            {
                                dataValue = dataValue.ToString().ToLower();
                            }

                            var dataConditionFilter =
                                StepConditionalControlHelper.GetConvertedDataFilterCondition(columnKey,
                                    FilterChangerOperators.EQ,
                                    columnValue
                                        .ToString());

                            newAppliedStep = new QueryListElementAppliedStepFilterInfo
                            {
                                DataFilter = dataConditionFilter,
                                RowFilterCode = new SimpleScriptInfo($"return item.{columnKey} == {dataValue}")
                            };
                            break;

                        case "Exclude":
                            // Builds the exclude filter the same way as Include, but with NE in
                            // DataFilter and ~= as the not-equal test in the script.
                            object filterValue = columnType == typeof(string) ? ToScriptStringLiteral(columnValue) : columnValue;

                            if (columnType == typeof(bool))
                            {
                                filterValue = filterValue.ToString().ToLower();
                            }

                            var rawConditionFilter =
                                StepConditionalControlHelper.GetConvertedDataFilterCondition(columnKey,
                                    FilterChangerOperators.NE,
                                    columnValue
                                        .ToString());

                            newAppliedStep = new QueryListElementAppliedStepFilterInfo
                            {
                                DataFilter = rawConditionFilter,
                                RowFilterCode =
                                    new SimpleScriptInfo($"return item.{columnKey} ~= {filterValue}")
                            };
                            break;

                        // Copies the cell text and returns at once, skipping the step dispatch
                        // below.
                        case "CopyToClipboard":
                            Clipboard.SetText(columnValue.ToString());
                            return;

                        case "FromTopToSelected":
                            newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                            {
                                Range = DataflowRangeDirection.Top,
                                RowCount = clickedRowNr + 1
                            };
                            break;

                        case "RangeSelected":
                            var takeRowRangeDialog = new AppliedStepRowRangeDialog
                            {
                                Owner = MainWindow.Current
                            };

                            if (takeRowRangeDialog.ShowDialog() == true)
                            {
                                newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                                {
                                    Range = DataflowRangeDirection.Range,
                                    StartingIndex = clickedRowNr,
                                    RowCount = takeRowRangeDialog.RowCount
                                };

                                break;
                            }

                            break;

                        case "FromSelectedToBottom":
                            newAppliedStep = new QueryListElementAppliedStepTakeRowRangeInfo
                            {
                                Range = DataflowRangeDirection.Last,
                                RowCount = (DataGrid.View.Records.Count - clickedRowNr)
                            };
                            break;
                    }

                    e.Handled = true;
                }
                else if (placementTarget is GridHeaderCellControl cellHeader)
                {
                    // MappingName keys the generated steps. HeaderText is the name shown to the
                    // user and is used by rename and type change. The column's grid position
                    // indexes the table for its current type.
                    var columnKey = cellHeader.Column.MappingName;
                    var columnHeader = cellHeader.Column.HeaderText;
                    var columnNr = DataGrid.Columns.IndexOf(cellHeader.Column);

                    switch (menuItemTag)
                    {
                        case "RenameColumn":

                            // Passes the current header text as the starting name. A cancelled
                            // dialog leaves the step null, so nothing is added.
                            var dialogRenameColumn = new RenameColumnDialog(columnHeader)
                                { Owner = MainWindow.Current };

                            if (dialogRenameColumn.ShowDialog() != true)
                            {
                                break;
                            }

                            newAppliedStep = new QueryListElementAppliedStepRenameColumnsInfo
                            {
                                ColumnNames = columnHeader,
                                NewColumnNames = dialogRenameColumn.DialogText
                            };
                            break;

                        case "UpdateColumn":
                            stepUpdateNeeded = true;
                            // The step carries only the column name, and stepUpdateNeeded routes
                            // it to OpenAppliedStepDialog so the user supplies the rest.
                            newAppliedStep = new QueryListElementAppliedStepUpdateColumnInfo
                                { ColumnName = columnKey };
                            break;

                        case "ChangeDataType":

                            var columnType = ItemsSource is DataView
                                ? (ItemsSource as DataView).Table.Columns[columnNr].DataType.Name
                                : _cachedDataTable?.Columns[columnNr].DataType.Name;
                            var dialogChangeDataType = new TypeChangeDialog(columnType)
                                { Owner = MainWindow.Current };

                            if (dialogChangeDataType.ShowDialog() != true)
                            {
                                break;
                            }

                            // Each target type gets a fill value: Number uses "0", Boolean uses
                            // "false", and any other type an empty string. The column name is
                            // wrapped in brackets, so Price is sent as [Price].
                            var defaultValue = string.Empty;
                            var selectedDataType = dialogChangeDataType.DialogType;

                            switch (selectedDataType)
                            {
                                case "Number":
                                    defaultValue = "0";
                                    break;

                                case "Boolean":
                                    defaultValue = "false";
                                    break;

                                default:
                                    break;
                            }

                            newAppliedStep = new QueryListElementAppliedStepChangeTypeInfo
                            {
                                ColumnNames = $"[{columnHeader}]",
                                ColumnDataTypes = selectedDataType,
                                ColumnDefaultValues = new[] { defaultValue }
                            };
                            break;

                        case "SortColumnAscending":
                            newAppliedStep = new QueryListElementAppliedStepSortColumnsInfo
                            {
                                ColumnNames = columnKey,
                                SortOrders = "Ascending"
                            };
                            break;

                        case "SortColumnDescending":
                            newAppliedStep = new QueryListElementAppliedStepSortColumnsInfo
                            {
                                ColumnNames = columnKey,
                                SortOrders = "Descending"
                            };
                            break;

                        case "CountColumn":
                            // Aggregate function text is joined with pipes. For a column Price,
                            // the count gives Count|PriceCount1 and the sum gives
                            // Sum|PriceSum1|Price, with an empty group list.
                            newAppliedStep = new QueryListElementAppliedStepAggregateInfo
                            {
                                Groups = "",
                                Functions = $"Count|{columnKey}Count1"
                            };
                            break;

                        case "SumColumn":
                            newAppliedStep = new QueryListElementAppliedStepAggregateInfo
                            {
                                Groups = "",
                                Functions = $"Sum|{columnKey}Sum1|{columnKey}"
                            };
                            break;


                        case "DeleteColumn":
                            newAppliedStep = new QueryListElementAppliedStepRemoveColumnsInfo
                                { ColumnNames = columnKey };
                            break;

                        case "FilterTrue":
                            newAppliedStep = new QueryListElementAppliedStepFilterInfo
                            {
                                DataFilter =
                                    StepConditionalControlHelper.GetConvertedDataFilterCondition(columnKey,
                                        FilterChangerOperators.EQ, "true"),
                                RowFilterCode =
                                    new SimpleScriptInfo($"return item.{columnKey} == true")
                            };
                            break;

                        case "FilterFalse":
                            newAppliedStep = new QueryListElementAppliedStepFilterInfo
                            {
                                DataFilter = StepConditionalControlHelper.GetConvertedDataFilterCondition(columnKey,
                                    FilterChangerOperators.EQ, "false"),
                                RowFilterCode =
                                    new SimpleScriptInfo($"return item.{columnKey} == false")
                            };
                            break;
                    }
                }

                // Looks for an EditQueryDialog among this control's visual ancestors. Inside one,
                // the step goes straight to that dialog; otherwise a new dialog is opened for the
                // InfoHelper's data source.
                var parentAddAppliedStepDialog = PbDataGrid.FindParent<EditQueryDialog>(this);

                if (parentAddAppliedStepDialog != null)
                {
                    if (stepUpdateNeeded)
                    {
                        parentAddAppliedStepDialog.OpenAppliedStepDialog(newAppliedStep);
                    }
                    else if (newAppliedStep != null)
                    {
                        parentAddAppliedStepDialog.AddAppliedStep(newAppliedStep);
                    }
                }
                else if (newAppliedStep != null)
                {
                    // For UpdateColumn the dialog is built without the step, and the step is
                    // opened in its editor below. Any other step is passed in as the dialog's
                    // initial step list.
                    var childAddAppliedStepDialog = stepUpdateNeeded
                        ? new EditQueryDialog(this.InfoHelper.DataSourceName) { Owner = MainWindow.Current }
                        : new EditQueryDialog(this.InfoHelper.DataSourceName,
                            new List<QueryListElementAppliedStepInfo> { newAppliedStep })
                            { Owner = MainWindow.Current };

                    // Closes the window that holds this grid before the new query dialog is shown
                    // modally.
                    this.GetParentOfTypeOrBaseType<ObdenixWindow>()?.Close();

                    if (stepUpdateNeeded)
                    {
                        childAddAppliedStepDialog.OpenAppliedStepDialog(newAppliedStep);
                    }

                    if (childAddAppliedStepDialog.ShowDialog() == true)
                    {
                        var query = childAddAppliedStepDialog.InnerQuery;

                        string queryName = null;

                        // The query is placed under the tree node named by the Source of its first
                        // step, but only when that step is an add-source step. If the node lookup
                        // fails, the query is not added.
                        if (query.AppliedSteps != null && query.AppliedSteps.Count > 0)
                        {
                            queryName = (query.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                        }

                        if (MainWindow.Current.GetDataOrVariableOrQueryItem(queryName) is
                                Core.TreeViewNodeItem clickedSource)
                        {
                            MainWindow.Current.ViewModel.AddQuery(query, clickedSource);
                            MainWindow.Current.UpdateHubflowEditorIfRequired();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, or null once the
        /// root is passed without a match.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentDependencyObject = VisualTreeHelper.GetParent(child);

            while (parentDependencyObject != null)
            {
                if (parentDependencyObject is T parent)
                {
                    return parent;
                }

                parentDependencyObject = VisualTreeHelper.GetParent(parentDependencyObject);
            }

            return null;
        }

        /// <summary>
        /// Cancels the grid's own record menu when it is raised on column 0 while the row header is
        /// shown, because that column is the row header itself. Menus of other types pass through
        /// unchanged.
        /// </summary>
        private void DataGridOnGridContextMenuOpening(object sender, GridContextMenuEventArgs e)
        {
            if (e.ContextMenuType != ContextMenuType.RecordCell)
            {
                return;
            }

            if (this.DataGrid.ShowRowHeader)
            {
                if (e.RowColumnIndex.ColumnIndex == 0)
                {
                    e.Handled = true;
                }
            }
        }

        private void DataGridOnItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {
            UpdateSizeOfColumns();
        }

        /// <summary>
        /// The sizing decision runs through Dispatcher.Invoke, which executes it synchronously on
        /// the control's thread. With no columns, ColumnSizer keeps its current value.
        /// </summary>
        private void UpdateSizeOfColumns()
        {
            Dispatcher.Invoke(() =>
            {
                if (DataGrid.Columns.Count <= 0)
                {
                    return;
                }

                if (DataGrid.Columns.Count <= MinStretchedNumberOfColumns)
                {
                    ColumnSizer = GridLengthUnitType.Star;
                }
                else
                {

                    ColumnSizer = GridLengthUnitType.None;
                }
            });
        }

        /// <summary>
        /// The editing header gets 70 units of height and its own template; the plain header gets
        /// 60 units.
        /// </summary>
        private void StyleDataGridHeader()
        {
            if (AllowEditing)
            {
                DataGrid.HeaderRowHeight = 70d;
                DataGrid.HeaderTemplate = FindResource("SfDataGridEditingHeaderTemplate") as DataTemplate;
            }
            else
            {
                DataGrid.HeaderRowHeight = 60d;
                DataGrid.HeaderTemplate = FindResource("SfDataGridHeaderTemplate") as DataTemplate;
            }
        }

        /// <summary>
        /// Chooses between the plain grid style and the numbered-rows style. Each call replaces the
        /// inner grid's whole Style.
        /// </summary>
        private void StyleDataGridHideRowIndex()
        {
            if (HideRowIndex)
            {
                DataGrid.Style = FindResource("SfDataGridStyle") as Style;
            }
            else
            {
                DataGrid.Style = FindResource("SfDataGridWithNumberedRowsStyle") as Style;
            }
        }
        
        private void ChangeGridProperties()
        {
            if (UseDrawing)
            {
                DataGrid.UseDrawing = Syncfusion.UI.Xaml.Grid.UseDrawing.Default;
            }
        }

        /// <summary>
        /// Any property change on the helper, whatever its name, reloads the grid from
        /// LastPreviewData.
        /// </summary>
        private void LastPreviewDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateGridSource();
        }

        /// <summary>
        /// Works in two modes. A non-null argument is a static source: the grid is cleared, and a
        /// DataView is bound as a new table from ToTable() with menus built, while any other
        /// enumerable is bound as it is with no menu rebuild. Without an argument the preview path
        /// runs: no preview means no change, a preview without data clears the grid, and otherwise
        /// menus are built, the table is copied into _cachedDataTable and the live table is bound.
        /// </summary>
        private void UpdateGridSource(IEnumerable staticGrid = null)
        {
            if (staticGrid != null)
            {
                this.Clear();

                if (staticGrid is DataView dataView)
                {
                    this.DataGrid.ItemsSource = dataView.ToTable();
                    this.Dispatcher.Invoke(ApplyContextMenus);
                    return;
                }

                this.DataGrid.ItemsSource = staticGrid;
                
                return;
            }

            
            if (this.InfoHelper?.LastPreviewData == null)
            {
                return;
            }

            if (!this.InfoHelper.LastPreviewData.HasData())
            {
                this.Dispatcher.Invoke(Clear);
                return;
            }

            this.Dispatcher.Invoke(ApplyContextMenus);

            // The copy is taken before binding, so it holds the original types and values that
            // DatatypeCombobox_SelectionChanged later restores from.
            this._cachedDataTable = this.InfoHelper.LastPreviewData.DataTable?.Copy();

            // Clearing first forces the grid to regenerate its columns even when the same table
            // instance is bound again.
            this.Dispatcher.Invoke(() =>
            {
                this.Clear();
                this.DataGrid.ItemsSource = this.InfoHelper.LastPreviewData.DataTable;
            });
        }

        /// <summary>
        /// Replaces every generated column with a text column, so numbers and booleans also display
        /// as text, and gives each column a minimum width of 100.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
        {
            e.Column = new GridTextColumn()
            {
                MappingName = e.Column.MappingName,
                HeaderText = e.Column.HeaderText
            };

            e.Column.MinimumWidth = 100;

            if (e.Column.DisplayBinding is Binding binding)
            {
                // A slash in a binding path would be read by WPF as the current-item separator.
                // Wrapping the path in an indexer, for example a/b to [a/b], keeps the slash as
                // part of the column key.
                if (binding.Path != null && binding.Path.Path.Contains("/"))
                {
                    e.Column.DisplayBinding = new Binding("[" + binding.Path.Path + "]");
                }
            }
        }

        /// <summary>
        /// Unbinding leaves the grid with no columns and no rows.
        /// </summary>
        public void Clear()
        {
            this.DataGrid.ItemsSource = null;
        }

        /// <summary>
        /// Converts one preview column to the type picked in its header combobox. The combobox's
        /// DataContext holds the column's mapping name. A column of the target type named temporary
        /// is inserted at the old column's position, filled row by row, and then the old column is
        /// removed and the new one takes its name. Grid columns, table columns and cached rows are
        /// matched by position.
        /// </summary>
        private void DatatypeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is not ComboBox combobox)
                {
                    return;
                }
                
                var contentName = combobox.DataContext as string;
                var selectedValue = combobox.SelectedValue != null ? combobox.SelectedValue.ToString() : string.Empty;

                var gridColumn = DataGrid.Columns.FirstOrDefault(c => c.MappingName == contentName);
                var table = this.InfoHelper.LastPreviewData.DataTable;

                if (gridColumn == null)
                {
                    return;
                }
                
                var columnNumber = DataGrid.Columns.IndexOf(gridColumn);
                var fromCharColumn = table.Columns[columnNumber];
                var columnName = fromCharColumn.ColumnName;
                var actualDataType = fromCharColumn.DataType.Name;

                actualDataType = actualDataType == "Double" ? "Number" : actualDataType;

                // Does nothing when the selection is empty or equals the column's current type,
                // with Double already mapped to Number.
                if (selectedValue.IsNullOrEmpty() || selectedValue == actualDataType)
                {
                    return;
                }

                var actualInformationalType = actualDataType switch
                {
                    "Number" => typeof(double),
                    "Boolean" => typeof(bool),
                    _ => typeof(string),
                };
                var oldColumn = table.Columns[columnName];
                var targetInformationalType = selectedValue switch
                {
                    "Number" => typeof(double),
                    "Boolean" => typeof(bool),
                    _ => typeof(string),
                };
                var oldDataType = _cachedDataTable.Columns[columnNumber].DataType;
                var showWarning = false;

                var temporaryColumn = new DataColumn("temporary", targetInformationalType);
                table.Columns.Add(temporaryColumn);
                temporaryColumn.SetOrdinal(table.Columns.IndexOf(oldColumn));

                var rowNumber = 0;

                foreach (DataRow dataRow in table.Rows)
                {
                    var conversionSuccess = true;
                    object originalValue = null;

                    // When the current type differs from the cached original type, values are read
                    // from the cached copy instead of the live table. For example, a text column
                    // holding "12" and "abc" becomes 12 and 0 as Number, with a warning for "abc".
                    // Changed back to String, it gets "12" and "abc" from the copy instead of "12"
                    // and "0".
                    if (!actualInformationalType.Equals(oldDataType))
                    {
                        originalValue = _cachedDataTable.Rows[rowNumber][columnName];
                    }

                    switch (selectedValue)
                    {
                        case "Number":
                            if (originalValue is null)
                            {
                                // Parsing uses the invariant culture with NumberStyles.Any, so
                                // "1,234.5" gives 1234.5. A failed parse stores 0 and triggers the
                                // warning.
                                conversionSuccess = double.TryParse(dataRow[columnName] as string,
                                    NumberStyles.Any, CultureInfo.InvariantCulture, out var x);
                                dataRow["temporary"] = x;
                            }
                            else
                            {
                                if (oldDataType == typeof(double))
                                {
                                    var x = (double)originalValue;
                                    dataRow["temporary"] = x;
                                }
                                else
                                {
                                    conversionSuccess = double.TryParse(_cachedDataTable.Rows[rowNumber][columnName] as string,
                                        NumberStyles.Any, CultureInfo.InvariantCulture, out var x);
                                    dataRow["temporary"] = x;
                                }
                            }

                            break;

                        case "Boolean":

                            if (originalValue is null)
                            {
                                // bool.TryParse accepts only true or false in any casing, so "1"
                                // or "yes" stores false and triggers the warning.
                                conversionSuccess = bool.TryParse(dataRow[columnName] as string, out var x);
                                dataRow["temporary"] = x;
                            }
                            else
                            {
                                if (oldDataType == typeof(bool))
                                {
                                    var x = (bool)originalValue;
                                    dataRow["temporary"] = x;
                                }
                                else
                                {
                                    conversionSuccess = bool.TryParse(_cachedDataTable.Rows[rowNumber][columnName] as string, out var x);
                                    dataRow["temporary"] = x;
                                }
                            }
                            break;

                        case "String":

                            if (originalValue is null)
                            {
                                dataRow["temporary"] = dataRow[columnName].ToString();
                            }
                            else
                            {
                                dataRow["temporary"] = originalValue.ToString();
                            }

                            break;
                    }

                    if (!conversionSuccess)
                    {
                        showWarning = true;
                    }

                    rowNumber++;
                }

                // Removing the old column by name and then renaming the temporary column keeps the
                // column's name and its position in the table.
                table.Columns.Remove(columnName);
                temporaryColumn.ColumnName = columnName;

                if (showWarning)
                {
                    MessageBoxHelper.ShowWarning(MainWindow.Current,
                        ResourcesHelper.GetValue("PbDataGrid_AtLeastOneValueCouldNotBeConverted_"));
                }

                // After the grid view refreshes, the changed table is written back to the helper,
                // and UpdatePreviewData(true) passes the change on. Any exception along the way is
                // shown as an error box instead of escaping the handler.
                DataGrid.View.Refresh();
                this.InfoHelper.LastPreviewData.DataTable = table;
                this.InfoHelper.UpdatePreviewData(true);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Depth-first search that checks each child before that child's own subtree and returns
        /// the first Visual of type T. It returns null when there is none.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Same depth-first, child-before-subtree search as GetVisualChild, but over any
        /// DependencyObject and callable from outside. It returns null when no match is found.
        /// </summary>
        public ChildItem FindVisualChild<ChildItem>(DependencyObject obj)
            where ChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildItem item)
                    return item;

                var childOfChild = FindVisualChild<ChildItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
    }
}
