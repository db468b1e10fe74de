/*
 * Renders an ObjectElementCollection bound to Source as a table of Border cells inside the
 * ExtendedGrid base control, with an optional header row, outer border, grid lines, rounded
 * corners and optional scrolling with a sticky header. A Source change or a collection change
 * leads to UpdateSource. UpdateSource builds the column list once, takes a snapshot of formatted
 * cell values, and then chooses one of three paths: rebind the existing cells, append a single
 * row, or rebuild the whole table through AdjustGridToColumnsDefinition. The column list, the name
 * mappings and the value snapshot are built once and shared by the later refreshes. Every
 * index-based method relies on the children being ordered as header cells first, then body cells
 * row by row.
 */
using Newtonsoft.Json;
using Obdenix.Controls.Helpers;
using Obdenix.Runtime.Scripting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Panel = System.Windows.Controls.Panel;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Each body row is one Border per configured column. When ShowHeader is set, the first
    /// _columns.Count children are the header cells. Row and column positions are recovered from a
    /// child's index in BaseControl.Children, so children must only be added in this order.
    /// </summary>
    public class ObdenixTableGrid : ObdenixControl<ExtendedGrid>
    {
        #region Properties
        public readonly static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(object), typeof(ObdenixTableGrid), new PropertyMetadata(null, OnSourcePropertyChanged));

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTableGrid)d).OnSourceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Detaches from the old collection before attaching to the new one, so a replaced
        /// collection no longer triggers redraws. Before the template is applied there is no grid
        /// to fill. UpdateVisual also calls UpdateSource for a collection Source.
        /// </summary>
        protected virtual void OnSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is ObjectElementCollection oec)
            {
                oec.CollectionChanged -= OnCollectionChanged;
            }

            if (TemplateApplied)
                UpdateSource(newValue);

            if (newValue is ObjectElementCollection newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Ignores senders that are not ObjectElementCollection and does nothing until the template
        /// is applied. An append at the end takes a fast path. Every other change, such as an
        /// insert, a removal or a reset, goes through UpdateSource, which compares the new data
        /// against what is already rendered.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                ObjectElementCollection collection = sender as ObjectElementCollection;
                if (collection == null)
                    return;

                if (TemplateApplied)
                {
                    DispatcherHelper.Run(() =>
                    {

                        if (e.Action == NotifyCollectionChangedAction.Add)
                        {
                            // For example, a collection grows from 3 to 4 items with the new item
                            // at index 3. Then 3 == 4 - 1, so only that row is added. An insert at
                            // index 1 fails this test and falls through to UpdateSource.
                            if (e.NewStartingIndex == collection.Count - 1)
                            {

                                // Fast track update
                                if (e.NewItems[0] is ObjectElement oe)
                                {
                                    // The returned element is not kept. The call throws
                                    // InvalidOperationException when the Source binding does not
                                    // resolve to a ListElement, and that stops the row from being
                                    // added.
                                    GetListElement();
                                    // AddRow itself drops the row when its index is at or beyond
                                    // MaxRows.
                                    AddRow(oe, collection, collection.Count - 1);
                                    return;
                                }
                            }
                        }

                        UpdateSource(collection);

                    });

                }
            }
            catch
            {
                // Any exception thrown while handling the change is swallowed and logged with a
                // fixed message.
                Common.Logging.Log.Error("Data refresh on collection change failed.");
            }
        }

        /// <summary>
        /// When true, grid row 0 holds one header cell per column, and every body row is placed one
        /// grid row lower.
        /// </summary>
        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }
        public readonly static DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ObdenixTableGrid), new PropertyMetadata(true));

        /// <summary>
        /// Upper limit on rendered rows (default 40). Building, caching, comparing and rebinding
        /// all stop at this many items, so later items are never shown.
        /// </summary>
        public int MaxRows
        {
            get => (int)GetValue(MaxRowsProperty);
            set => SetValue(MaxRowsProperty, value);
        }
        public readonly static DependencyProperty MaxRowsProperty =
            DependencyProperty.Register("MaxRows", typeof(int), typeof(ObdenixTableGrid), new PropertyMetadata(40));

        /// <summary>
        /// Draws the outer outline on the edge cells. With Scrollable it also draws ScrollFrame's
        /// border, but only while the content overflows.
        /// </summary>
        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }
        public readonly static DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ObdenixTableGrid), new PropertyMetadata(false));

        /// <summary>
        /// Adds a right-hand line of BorderSize to every cell except those in the last column.
        /// </summary>
        public bool ShowVerticalLines
        {
            get => (bool)GetValue(ShowVerticalLinesProperty);
            set => SetValue(ShowVerticalLinesProperty, value);
        }
        public readonly static DependencyProperty ShowVerticalLinesProperty =
            DependencyProperty.Register("ShowVerticalLines", typeof(bool), typeof(ObdenixTableGrid), new PropertyMetadata(false));

        /// <summary>
        /// Adds a bottom line of BorderSize to every cell except those in the bottom row.
        /// </summary>
        public bool ShowHorizontalLines
        {
            get => (bool)GetValue(ShowHorizontalLinesProperty);
            set => SetValue(ShowHorizontalLinesProperty, value);
        }
        public readonly static DependencyProperty ShowHorizontalLinesProperty =
            DependencyProperty.Register("ShowHorizontalLines", typeof(bool), typeof(ObdenixTableGrid), new PropertyMetadata(false));

        /// <summary>
        /// Turns on both scroll bars (Auto), the sticky header and the rounded clip of the
        /// scroller. When false, both scroll bars are Disabled.
        /// </summary>
        public bool Scrollable
        {
            get => (bool)GetValue(ScrollableProperty);
            set => SetValue(ScrollableProperty, value);
        }
        public readonly static DependencyProperty ScrollableProperty =
            DependencyProperty.Register("Scrollable", typeof(bool), typeof(ObdenixTableGrid), new PropertyMetadata(false));

        /// <summary>
        /// Thickness used for the outer border and for the vertical and horizontal grid lines.
        /// </summary>
        public double BorderSize
        {
            get => (double)GetValue(BorderSizeProperty);
            set => SetValue(BorderSizeProperty, value);
        }
        public readonly static DependencyProperty BorderSizeProperty =
            DependencyProperty.Register("BorderSize", typeof(double), typeof(ObdenixTableGrid), new PropertyMetadata((double)1));

        /// <summary>
        /// Applied only to the outer corner cells, the scroll frame and the scroll clip; inner
        /// cells keep square corners.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        public readonly static DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixTableGrid), new PropertyMetadata(new CornerRadius()));

        /// <summary>
        /// Applied as the margin of every header and body TextBlock (default 10, 5, 10, 5).
        /// </summary>
        public Thickness CellPadding
        {
            get => (Thickness)GetValue(CellPaddingProperty);
            set => SetValue(CellPaddingProperty, value);
        }
        public readonly static DependencyProperty CellPaddingProperty =
            DependencyProperty.Register("CellPadding", typeof(Thickness), typeof(ObdenixTableGrid), new PropertyMetadata(new Thickness(10, 5, 10, 5)));

        /// <summary>
        /// Name of a style in the parent ScreenView's Styles. If no style has this name, the style
        /// named "default" is used.
        /// </summary>
        public string HeaderFont
        {
            get => (string)GetValue(HeaderFontProperty);
            set => SetValue(HeaderFontProperty, value);
        }
        public readonly static DependencyProperty HeaderFontProperty =
            DependencyProperty.Register("HeaderFont", typeof(string), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        /// <summary>
        /// Header cell background. In sticky mode a null value is replaced by the control's
        /// Background so that scrolled rows do not show through the header.
        /// </summary>
        public Brush HeaderBackground
        {
            get => (Brush)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }
        public readonly static DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        public Brush BodyBackground
        {
            get => (Brush)GetValue(BodyBackgroundProperty);
            set => SetValue(BodyBackgroundProperty, value);
        }
        public readonly static DependencyProperty BodyBackgroundProperty =
            DependencyProperty.Register("BodyBackground", typeof(Brush), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        /// <summary>
        /// Brush given to every cell of a tapped row. A null value leaves the row's backgrounds
        /// unchanged.
        /// </summary>
        public Brush ActiveRow
        {
            get => (Brush)GetValue(ActiveRowProperty);
            set => SetValue(ActiveRowProperty, value);
        }
        public readonly static DependencyProperty ActiveRowProperty =
            DependencyProperty.Register("ActiveRow", typeof(Brush), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        /// <summary>
        /// Brush given to the tapped cell. It is applied after ActiveRow, so it takes precedence on
        /// that cell.
        /// </summary>
        public Brush ActiveCell
        {
            get => (Brush)GetValue(ActiveCellProperty);
            set => SetValue(ActiveCellProperty, value);
        }
        public readonly static DependencyProperty ActiveCellProperty =
            DependencyProperty.Register("ActiveCell", typeof(Brush), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        public string BodyFont
        {
            get => (string)GetValue(BodyFontProperty);
            set => SetValue(BodyFontProperty, value);
        }
        public readonly static DependencyProperty BodyFontProperty =
            DependencyProperty.Register("BodyFont", typeof(string), typeof(ObdenixTableGrid), new PropertyMetadata(null));

        /// <summary>
        /// JSON array of TableGridColumn. When empty or whitespace, one column is made per list
        /// element column, using its name as both data element and caption. It is read only the
        /// first time _columns is built; later changes are not picked up.
        /// </summary>
        public string ColumnsDefinition
        {
            get => (string)GetValue(ColumnsDefinitionProperty);
            set => SetValue(ColumnsDefinitionProperty, value);
        }
        public readonly static DependencyProperty ColumnsDefinitionProperty =
            DependencyProperty.Register("ColumnsDefinition", typeof(string), typeof(ObdenixTableGrid), new PropertyMetadata(string.Empty));
        #endregion

        #region Events
        /// <summary>
        /// Bubbling routed event raised once per body row after its cells are created. It is raised
        /// again for all rows by SimulateDataRowLoadedEvents when values change but the row count
        /// does not.
        /// </summary>
        public event EventHandler<DataRowLoadedRoutedEventArgs> DataRowLoaded
        {
            add { this.AddHandler(DataRowLoadedEvent, value); }
            remove { this.RemoveHandler(DataRowLoadedEvent, value); }
        }

        protected void RaiseDataRowLoaded(int index, IList<DataRowColumn> columns, ObjectElementUserData dataRow)
        {
            RaiseEvent(new DataRowLoadedRoutedEventArgs(index, columns, dataRow, DataRowLoadedEvent, this));
        }

        public static readonly RoutedEvent DataRowLoadedEvent =
            EventManager.RegisterRoutedEvent(
                "DataRowLoaded",
                RoutingStrategy.Bubble,
                typeof(EventHandler<DataRowLoadedRoutedEventArgs>),
                typeof(ObdenixTableGrid));

        /// <summary>
        /// Bubbling routed event raised from OnBorderTapped with the zero-based body row, the
        /// column index and the tapped cell's DataRowColumn.
        /// </summary>
        public event EventHandler<CellTappedRoutedEventArgs> CellTapped
        {
            add { this.AddHandler(CellTappedEvent, value); }
            remove { this.RemoveHandler(CellTappedEvent, value); }
        }

        protected void RaiseCellTapped(int row, int column, DataRowColumn columns)
        {
            RaiseEvent(new CellTappedRoutedEventArgs(row, column, columns, CellTappedEvent, this));
        }

        public static readonly RoutedEvent CellTappedEvent =
            EventManager.RegisterRoutedEvent(
                "CellTapped",
                RoutingStrategy.Bubble,
                typeof(EventHandler<CellTappedRoutedEventArgs>),
                typeof(ObdenixTableGrid));
        #endregion

        #region Private Members
        /// <summary>
        /// Cells recoloured by the last tap, mapped to their previous backgrounds, so the next tap
        /// can restore them before highlighting again.
        /// </summary>
        private readonly Dictionary<Border, Brush> _oldBackgrounds = new Dictionary<Border, Brush>();
        /// <summary>
        /// Header borders of the current build, used by the sticky header and the scroll bar inset.
        /// Cleared at the start of each full rebuild.
        /// </summary>
        private readonly List<Border> _headerBorders = new List<Border>();
        /// <summary>
        /// Parent ScreenView, resolved once in InitializeTemplate and used for style lookups.
        /// </summary>
        private ScreenView _screen;
        private Style _bodyFontStyle;
        private Style _headerFontStyle;
        private ScrollViewer _scroller;
        /// <summary>
        /// A single transform shared by all header borders. Its Y is bound to the scroller's
        /// VerticalOffset, so the header moves down by exactly the scrolled distance and appears
        /// fixed at the top.
        /// </summary>
        private TranslateTransform _headerTransform;
        /// <summary>
        /// Found lazily in the scroller's template as PART_VerticalScrollBar; stays null if the
        /// template has no such part.
        /// </summary>
        private ScrollBar _verticalScrollBar;
        private Border _scrollFrame;
        /// <summary>
        /// Maps a list column name to its configured column index and format. It is built once by
        /// CacheSource, and its key order also supplies the column names used by
        /// SimulateDataRowLoadedEvents.
        /// </summary>
        private Dictionary<string, Tuple<int, string>> _columnMapping;
        /// <summary>
        /// Formatted cell strings of the previous snapshot in row-major order. For 2 rows and 3
        /// columns it holds 6 entries, and row 1 column 0 is at index 3.
        /// </summary>
        private List<string> _cachedSource = new List<string>();
        /// <summary>
        /// Rows collected by SimulateDataRowLoadedEvents before they are raised: body row index,
        /// its cells and its item.
        /// </summary>
        private List<Tuple<int, IList<DataRowColumn>, ObjectElementUserData>> _cachedDataRowLoadedData;
        /// <summary>
        /// Case-insensitive map from a column name to the list element column name. It is filled
        /// once from the list element's columns, and the first name wins on duplicates.
        /// </summary>
        private Dictionary<string, string> _elementNameMapping;
        /// <summary>
        /// Configured columns. They are built once, from ColumnsDefinition or from the list
        /// element, and reused on every refresh.
        /// </summary>
        private ObservableCollection<TableGridColumn> _columns;
        #endregion

        #region Constructors

        public ObdenixTableGrid()
        {
            DefaultStyleKey = typeof(ObdenixTableGrid);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Resolves the body and header styles by name, falling back to "default". First throws
        /// when the chosen name is also missing. The scroller and frame are looked up as the
        /// "Scroll" and "ScrollFrame" template parts; if either is missing, the features that use
        /// it are skipped.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            _screen = this.GetParent<ScreenView>();
            _bodyFontStyle = _screen.Styles.First(f => f.Name == (_screen.Styles.Any(i => i.Name == BodyFont) ? BodyFont : "default")).Style;
            _headerFontStyle = _screen.Styles.First(f
                    => f.Name == (ContainingScreenView.Styles.Any(i => i.Name == HeaderFont) ? HeaderFont : "default")).Style;

            _scroller = GetTemplateChild("Scroll") as ScrollViewer;
            _scrollFrame = GetTemplateChild("ScrollFrame") as Border;

            // Layout rounding snaps the thin cell borders to whole device pixels, so adjacent
            // lines do not blur or leave gaps.
            BaseControl.UseLayoutRounding = true;
            if (_scroller != null)
            {
                // Both the frame border and the clip depend on the scroller's size, so they are
                // recomputed whenever it is resized.
                _scroller.SizeChanged += (_, _) => UpdateScrollFrame();
                _scroller.ScrollChanged += OnScrollerScrollChanged;
            }

        }

        /// <summary>
        /// Re-runs UpdateSource when a collection is bound, so appearance changes reach the cells.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            if (Source != null && Source is ObjectElementCollection)
                UpdateSource(Source);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Central refresh. The column setup is done once. The current values are snapshotted, and
        /// the rendered row count is compared with min(MaxRows, Count). If the count is equal, the
        /// cells are rebound and DataRowLoaded is replayed when values differ. If it grew by
        /// exactly one and the old values are unchanged, one row is appended. Otherwise all cells
        /// are cleared and rebuilt, or a message is shown. Exceptions are logged and not rethrown.
        /// </summary>
        protected void UpdateSource(object source)
        {
            try
            {
                ListElement le = null;

                // The name mapping must exist before CacheSource, because CacheSource checks each
                // configured column against it and throws MessageException for unknown names.
                if (_elementNameMapping == null)
                {
                    if (le == null)
                        le = GetListElement();

                    // Keyed by the column name, ignoring case as the row's property lookup does:
                    // a column definition's data element names the list column by its name.
                    _elementNameMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var c in le.Columns)
                        if (!_elementNameMapping.ContainsKey(c.Name))
                            _elementNameMapping.Add(c.Name, c.Name);
                }

                if (_columns == null)
                {
                    if (ColumnsDefinition.IsNullOrWhiteSpace())
                    {
                        if (le == null)
                            le = GetListElement();

                        _columns = new ObservableCollection<TableGridColumn>();
                        le.Columns.ForEach(c =>
                        {
                            _columns.Add(new TableGridColumn()
                            {
                                DataElementName = c.Name,
                                Caption = c.Name
                            });
                        });
                    }
                    else
                    {
                        _columns = JsonConvert.DeserializeObject<ObservableCollection<TableGridColumn>>(ColumnsDefinition);
                    }
                }

                ObjectElementCollection oec = source as ObjectElementCollection;
                // The snapshot is taken before comparing. _cachedSource still holds the previous
                // snapshot at this point.
                var newSource = CacheSource(oec);
                bool rowCountIncreasedByOne = false;

                // With a header, 2 columns and 3 rendered rows there are 2 + 6 = 8 children, so
                // oldRows is 3. A source of 3 items keeps the structure, while a source of 4 items
                // reports an increase by one.
                if (!SourceStructureChanged(oec, out rowCountIncreasedByOne))
                {
                    UpdateControlBindings(oec);
                    if (ChangesHappend(newSource, _cachedSource))
                        SimulateDataRowLoadedEvents(oec);
                }
                else if (rowCountIncreasedByOne && !ChangesHappend(newSource, _cachedSource))
                {
                    // Add only one row if nothing has changed in the other rows

                    // Are we over maxrows, then we don't add.
                    if (oec.Count > MaxRows)
                        return;

                    if (le == null)
                        le = GetListElement();

                    // Appends cells for the last item at row index Count - 1, placed after all
                    // existing children.
                    AddRow(oec.Last(), oec, (oec.Count - 1));

                    // Adds one empty slot per column for the new row, so that
                    // UpdateCacheNewRowValues can write the row's displayed text into those
                    // indexes.
                    for (int i = 0; i < _columns.Count; i++)
                        _cachedSource.Add(string.Empty);

                    UpdateControlBindings(oec);
                    UpdateCacheNewRowValues(_cachedSource);
                }
                else
                {
                    _cachedSource = newSource;
                    // Full rebuild: every existing cell is dropped, and
                    // AdjustGridToColumnsDefinition or SetGridToNonDataState then rewrites the
                    // Columns and Rows specifications.
                    BaseControl.Children.Clear();
                    // Without a binding expression the list element cannot be found by
                    // GetListElement, so a directly assigned Source is shown as "No data source
                    // defined".
                    var bindingExpression = BindingOperations.GetBindingExpressionBase(this, SourceProperty);

                    if (source == null || bindingExpression == null)
                    {
                        SetGridToNonDataState("No data source defined");
                    }
                    else if (source != null && !(source is ObjectElementCollection))
                    {
                        SetGridToNonDataState("Data source is not valid.");
                    }
                    else
                    {
                        try
                        {
                            if (le == null)
                                le = GetListElement();

                            // The control's own border is zeroed; outlines come from the edge
                            // cells and from ScrollFrame instead.
                            BorderThickness = new Thickness(0);

                            if (Scrollable)
                            {
                                _scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                                _scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            }
                            else
                            {
                                _scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                _scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            }

                            AdjustGridToColumnsDefinition(le, source as ObjectElementCollection, _columns);

                        }
                        catch (Exception e)
                        {
                            // A MessageException carries a message meant for display, such as an
                            // unknown data element or control type, so it is shown as is. Any
                            // other exception is shown with its full text.
                            if (e is MessageException)
                                SetGridToNonDataState(e.Message);
                            else
                                SetGridToNonDataState("An error occured:\r\n" + e);

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }

        }
        /// <summary>
        /// Finds the ListElement behind the Source binding. The path comes from a Binding's Path
        /// or, for a MultiBinding, from a string ConverterParameter, and is looked up in the
        /// screens' data context. Any other case throws InvalidOperationException.
        /// </summary>
        private ListElement GetListElement()
        {
            var be = BindingOperations.GetBindingExpressionBase(this, SourceProperty);
            if (be != null)
            {
                string path = null;
                if (be.ParentBindingBase is Binding)
                {
                    path = ((Binding)be.ParentBindingBase).Path.Path;
                }
                else if (be.ParentBindingBase is MultiBinding)
                {
                    path = ((MultiBinding)be.ParentBindingBase).ConverterParameter as string;
                }

                if (path.IsNotNullOrWhiteSpace())
                {
                    if (RuntimePage.Current.GetScreensDataContext()[path] is ListElement listElement)
                        return listElement;
                }
            }

            throw new InvalidOperationException("The source could not be detected from the binding in the TableGrid control.");
        }
        /// <summary>
        /// Appends one body row at currentRow, adds one entry to the Rows specification, and strips
        /// the bottom edge styling from the previous last row so the outline continues below the
        /// new row. Raises DataRowLoaded for the added row.
        /// </summary>
        private void AddRow(ObjectElement item, ObjectElementCollection source, int currentRow)
        {
            if (currentRow >= MaxRows)
                return;

            BaseControl.Rows += ",Auto";

            int column = 0;
            List<DataRowColumn> dataRowColumns = new List<DataRowColumn>();
            foreach (var col in _columns)
            {
                // Stops adding cells once the grid holds 10000 children, which caps the element
                // count for very wide or long tables.
                if (BaseControl.Children.Count >= 10000)
                    break;

                var border = AddCell(col, item, dataRowColumns);

                bool isTopRow = !ShowHeader && currentRow == 0;
                // The new row counts as the bottom row when it is the last visible one. For
                // example, with Count 5 and MaxRows 40, row 4 gets the bottom corners and the
                // bottom border.
                bool isBottomRow = currentRow == Math.Min(MaxRows, source.Count) - 1;
                bool isLeftColumn = column == 0;
                bool isRightColumn = column == _columns.Count - 1;

                if (isLeftColumn || isRightColumn)
                    border.CornerRadius = new CornerRadius(isTopRow && isLeftColumn ? CornerRadius.TopLeft : 0,
                                                           isTopRow && isRightColumn ? CornerRadius.TopRight : 0,
                                                           isBottomRow && isRightColumn ? CornerRadius.BottomRight : 0,
                                                           isBottomRow && isLeftColumn ? CornerRadius.BottomLeft : 0);

                border.BorderThickness = new Thickness(isLeftColumn && ShowBorder ? BorderSize : 0,
                                                       isTopRow && ShowBorder ? BorderSize : 0,
                                                       (isRightColumn && ShowBorder) || (!isRightColumn && ShowVerticalLines) ? BorderSize : 0,
                                                       (isBottomRow && ShowBorder) || (!isBottomRow && ShowHorizontalLines) ? BorderSize : 0);

                border.Background = BodyBackground;
                border.BorderBrush = BorderBrush;

                System.Windows.Controls.Grid.SetColumn(border, column++);
                System.Windows.Controls.Grid.SetRow(border, currentRow + (ShowHeader ? 1 : 0));

                if (BaseControl.Children.Count >= _columns.Count)
                {
                    // One cell per column is added, so the cell Children.Count - _columns.Count
                    // positions back is the same column one row up. With a header, 2 columns and 2
                    // rows (6 children), column 0 of the new row looks at index 4, which is row 2,
                    // column 0.
                    var borderAbove = BaseControl.Children[BaseControl.Children.Count - _columns.Count] as Border;

                    // Passes isTop when the cell above sits in grid row 0, so a header or
                    // first-row cell keeps its top border.
                    AdjustBorderAbove(borderAbove, isLeftColumn, isRightColumn, System.Windows.Controls.Grid.GetRow(borderAbove) == 0);
                }

                BaseControl.Children.Add(border);

                // Tags the cell for UI automation with the control ID and its grid row and column.
                RuntimeAutomationHelper.AssignGridCellId(border, ID, System.Windows.Controls.Grid.GetRow(border), System.Windows.Controls.Grid.GetColumn(border));

            }

            RaiseDataRowLoaded(currentRow, dataRowColumns, new Obdenix.Runtime.Scripting.ObjectElementUserData(item));
        }

        /// <summary>
        /// Reworks a cell that is no longer in the bottom row. Its top corners are kept and its
        /// bottom corners are set to 0. Its bottom border becomes a horizontal line only if
        /// ShowHorizontalLines is set, while the left, top and right borders follow the same rules
        /// as in AddRow.
        /// </summary>
        private void AdjustBorderAbove(Border border, bool isLeft, bool isRight, bool isTop)
        {
            if (border != null)
            {
                bool isBottom = false;

                if (isLeft || isRight)
                {
                    border.CornerRadius = new CornerRadius(border.CornerRadius.TopLeft,
                                                           border.CornerRadius.TopRight,
                                                           isBottom && isRight ? CornerRadius.BottomRight : 0,
                                                           isBottom && isLeft ? CornerRadius.BottomLeft : 0);
                }

                border.BorderThickness = new Thickness(isLeft && ShowBorder ? BorderSize : 0,
                                                       isTop && ShowBorder ? BorderSize : 0,
                                                       (isRight && ShowBorder) || (!isRight && ShowVerticalLines) ? BorderSize : 0,
                                                       (isBottom && ShowBorder) || (!isBottom && ShowHorizontalLines) ? BorderSize : 0);
            }
        }

        /// <summary>
        /// Creates one body cell. If the item lacks the column's data element, or the control type
        /// is not "TextBlock", the Border comes back empty. A TextBlock is bound to the item's
        /// property through DataElementToFormattedStringConverter using the column's Format, so
        /// later value changes update the text without a rebuild.
        /// </summary>
        private Border AddCell(TableGridColumn column, ObjectElement item, List<DataRowColumn> dataRowColumns)
        {
            DataElement dataElement = item.Properties[column.DataElementName];

            Border border = new Border();
            if (dataElement == null)
                return border;

            var value = dataElement.Value;

            if (column.ControlType.Equals("TextBlock"))
            {
                TextBlock cell = new TextBlock
                {
                    Margin = CellPadding,
                    Style = _bodyFontStyle,
                };

                // Set up the binding.
                Binding bind = new Binding(column.DataElementName);
                bind.Source = item;
                bind.Converter = DataElementToFormattedStringConverter.Instance;
                bind.ConverterParameter = new DataElementToFormattedStringConverterParameterInfo()
                {
                    DataElement = dataElement,
                    Format = column.Format,
                };

                cell.SetBinding(TextBlock.TextProperty, bind);

                // Alignment matches only the exact strings "Right" and "Center"; any other value
                // keeps the default alignment.
                if (!string.IsNullOrWhiteSpace(column.Aligment) && column.Aligment.Equals("Right"))
                {
                    cell.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (!string.IsNullOrWhiteSpace(column.Aligment) && column.Aligment.Equals("Center"))
                {
                    cell.HorizontalAlignment = HorizontalAlignment.Center;
                }

                // A column-level font overrides the body style, again falling back to "default"
                // when no style with that name exists.
                if (!string.IsNullOrWhiteSpace(column.Font))
                {
                    cell.Style = _screen.Styles.First(f
                        => f.Name == (ContainingScreenView.Styles.Any(i => i.Name == column.Font) ? column.Font : "default")).Style;
                }

                border.Child = cell;

                // Only TextBlock cells get the tap handler, so empty cells never raise CellTapped.
                border.AddTappedHandler(OnBorderTapped);

                dataRowColumns.Add(new DataRowColumn(column.Caption, border, cell));
            }

            return border;
        }

        /// <summary>
        /// Full build. It writes the Columns specification, joining the widths with commas, or "*"
        /// for one column or none. It sets the Rows specification, adds the header cells, then adds
        /// the body cells row by row up to MaxRows. Finally it applies the sticky header and the
        /// scroll frame.
        /// </summary>
        private void AdjustGridToColumnsDefinition(ListElement listElement, ObjectElementCollection source, ObservableCollection<TableGridColumn> columns)
        {
            _headerBorders.Clear();

            // Define Grid
            if (columns.Count <= 1)
            {
                BaseControl.Columns = "*";
            }
            else
            {
                string colWidths = string.Empty;
                foreach (var column in columns)
                    colWidths += column.Width + ",";

                colWidths = colWidths.Substring(0, colWidths.Length - 1);

                BaseControl.Columns = colWidths;
            }

            // Visible body rows. For example, 55 items with MaxRows 40 gives 40.
            int rows = Math.Min(MaxRows, source.Count);

            if (rows == 1)
                BaseControl.Rows = ",";
            else
            {
                if (!ShowHeader && rows == 0)
                    return;

                // Holds rows commas with a header and rows - 1 without one. For example, 3 rows
                // with a header give ",,,", and 3 rows without a header give ",,". With no rows
                // and no header nothing is built.
                BaseControl.Rows = new string(',', rows - (!ShowHeader ? 1 : 0));
            }

            // Add Header
            int col = 0;
            if (ShowHeader)
            {
                foreach (var column in columns)
                {
                    var headerCell = new TextBlock
                    {
                        Text = column.Caption,
                        Margin = CellPadding,
                        Style = _headerFontStyle,
                    };

                    if (!string.IsNullOrWhiteSpace(column.Aligment) && column.Aligment.Equals("Right"))
                    {
                        headerCell.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                    else if (!string.IsNullOrWhiteSpace(column.Aligment) && column.Aligment.Equals("Center"))
                    {
                        headerCell.HorizontalAlignment = HorizontalAlignment.Center;
                    }

                    Border border = new Border()
                    {
                        BorderBrush = BorderBrush,
                        Background = HeaderBackground,
                    };

                    bool isTopRow = true;
                    // With no body rows the header is the last row, so it carries the bottom
                    // corners and the bottom border.
                    bool isBottomRow = rows == 0;
                    bool isLeftColumn = col == 0;
                    bool isRightColumn = col == columns.Count - 1;

                    if (isLeftColumn || isRightColumn)
                        border.CornerRadius = new CornerRadius(isTopRow && isLeftColumn ? CornerRadius.TopLeft : 0,
                                                               isTopRow && isRightColumn ? CornerRadius.TopRight : 0,
                                                               isBottomRow && isRightColumn ? CornerRadius.BottomRight : 0,
                                                               isBottomRow && isLeftColumn ? CornerRadius.BottomLeft : 0);

                    border.BorderThickness = new Thickness(isLeftColumn && ShowBorder ? BorderSize : 0,
                                                           isTopRow && ShowBorder ? BorderSize : 0,
                                                           (isRightColumn && ShowBorder) || (!isRightColumn && ShowVerticalLines) ? BorderSize : 0,
                                                           (isBottomRow && ShowBorder) || (!isBottomRow && ShowHorizontalLines) ? BorderSize : 0);

                    border.Child = headerCell;

                    System.Windows.Controls.Grid.SetColumn(border, col++);
                    System.Windows.Controls.Grid.SetRow(border, 0);

                    BaseControl.Children.Add(border);
                    _headerBorders.Add(border);

                    RuntimeAutomationHelper.AssignGridCellId(border, ID, System.Windows.Controls.Grid.GetRow(border), System.Windows.Controls.Grid.GetColumn(border));

                }
            }

            int row = 0;
            int cellCount = 0;
            foreach (var item in source)
            {
                if (row >= MaxRows)
                    break;

                col = 0;
                List<DataRowColumn> dataRowColumns = new List<DataRowColumn>();
                foreach (var column in columns)
                {
                    if (BaseControl.Children.Count >= 10000)
                        break;

                    // A missing data element aborts the whole build with a message shown in the
                    // grid. This differs from AddCell, which alone would return an empty cell.
                    DataElement dataElement = item.Properties[column.DataElementName];
                    if (dataElement is null)
                    {
                        throw new MessageException("The data element '" + column.DataElementName + "' is not part of the data source. Please check the Table Grid definition.");
                    }

                    Border border = new Border();
                    if (column.ControlType.Equals("TextBlock"))
                    {
                        border = AddCell(column, item, dataRowColumns);
                    }
                    else
                    {
                        throw new MessageException("Control Type '" + column.ControlType + "' unknown");
                    }

                    // The first body row takes the top corners and top border only when there is
                    // no header above it.
                    bool isTopRow = !ShowHeader && row == 0;
                    bool isBottomRow = row == rows - 1;
                    bool isLeftColumn = col == 0;
                    bool isRightColumn = col == columns.Count - 1;

                    if (isLeftColumn || isRightColumn)
                        border.CornerRadius = new CornerRadius(isTopRow && isLeftColumn ? CornerRadius.TopLeft : 0,
                                                               isTopRow && isRightColumn ? CornerRadius.TopRight : 0,
                                                               isBottomRow && isRightColumn ? CornerRadius.BottomRight : 0,
                                                               isBottomRow && isLeftColumn ? CornerRadius.BottomLeft : 0);

                    border.BorderThickness = new Thickness(isLeftColumn && ShowBorder ? BorderSize : 0,
                                                           isTopRow && ShowBorder ? BorderSize : 0,
                                                           (isRightColumn && ShowBorder) || (!isRightColumn && ShowVerticalLines) ? BorderSize : 0,
                                                           (isBottomRow && ShowBorder) || (!isBottomRow && ShowHorizontalLines) ? BorderSize : 0);

                    border.BorderBrush = BorderBrush;
                    border.Background = BodyBackground;

                    System.Windows.Controls.Grid.SetColumn(border, col++);
                    System.Windows.Controls.Grid.SetRow(border, row + (ShowHeader ? 1 : 0));

                    BaseControl.Children.Add(border);

                    cellCount++;

                    RuntimeAutomationHelper.AssignGridCellId(border, ID, System.Windows.Controls.Grid.GetRow(border), System.Windows.Controls.Grid.GetColumn(border));
                }

                // Raised after each row's cells are created, carrying the DataRowColumn entries
                // that AddCell collected.
                RaiseDataRowLoaded(row, dataRowColumns, new Obdenix.Runtime.Scripting.ObjectElementUserData(item));
                row++;

            }

            // Both steps need the header list and the finished layout, so they run after all cells
            // have been added.
            ApplyStickyHeader();
            UpdateScrollFrame();
        }

        /// <summary>
        /// Sticky mode applies only when scrolling and a header are both on. It gives each header
        /// border the shared offset transform and a Z index of 1 so it draws over body cells. A
        /// header without a background is given the control's Background.
        /// </summary>
        private void ApplyStickyHeader()
        {
            if (!Scrollable || !ShowHeader)
                return;

            if (_headerTransform == null)
            {
                _headerTransform = new TranslateTransform();
                BindingOperations.SetBinding(_headerTransform, TranslateTransform.YProperty,
                    new Binding("VerticalOffset") { Source = _scroller });
            }

            foreach (var border in _headerBorders)
            {
                border.RenderTransform = _headerTransform;
                Panel.SetZIndex(border, 1);
                border.Background ??= Background;
            }

            InsetVerticalScrollBarBelowHeader();
        }

        /// <summary>
        /// Moves the vertical scroll bar below the header so it does not run under the sticky
        /// cells. ApplyTemplate ensures the template parts exist before the lookup.
        /// </summary>
        private void InsetVerticalScrollBarBelowHeader()
        {
            var header = _headerBorders.FirstOrDefault();
            if (header == null)
                return;

            if (_verticalScrollBar == null)
            {
                _scroller.ApplyTemplate();
                _verticalScrollBar = _scroller.Template?.FindName("PART_VerticalScrollBar", _scroller) as ScrollBar;
            }

            if (_verticalScrollBar == null)
                return;

            UpdateVerticalScrollBarInset(header);

            // Unsubscribing first keeps a repeated call on the same header border from adding a
            // second handler.
            header.SizeChanged -= OnHeaderSizeChanged;
            header.SizeChanged += OnHeaderSizeChanged;
        }

        private void OnHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement header)
                UpdateVerticalScrollBarInset(header);
        }

        /// <summary>
        /// The top margin equals the header's rendered height. A 30-pixel header starts the scroll
        /// bar 30 pixels down.
        /// </summary>
        private void UpdateVerticalScrollBarInset(FrameworkElement header)
        {
            if (_verticalScrollBar != null)
                _verticalScrollBar.Margin = new Thickness(0, header.ActualHeight, 0, 0);
        }

        /// <summary>
        /// The frame draws the outline only when Scrollable, ShowBorder and actual overflow all
        /// hold; in every other case the edge cells draw it. The clip is refreshed afterwards.
        /// </summary>
        private void UpdateScrollFrame()
        {
            if (_scrollFrame != null)
            {
                _scrollFrame.CornerRadius = CornerRadius;
                _scrollFrame.BorderBrush = BorderBrush;
                _scrollFrame.BorderThickness = Scrollable && ShowBorder && IsScrolling
                    ? new Thickness(BorderSize) : new Thickness(0);
            }

            UpdateScrollClip();
        }

        /// <summary>
        /// The 0.5 tolerance ignores rounding differences. An extent of 400.3 with a viewport of
        /// 400 does not count as scrolling.
        /// </summary>
        private bool IsScrolling
            => _scroller != null && _scroller.ExtentHeight - _scroller.ViewportHeight > 0.5;

        private void OnScrollerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only viewport size and extent height changes matter here; plain offset changes are
            // ignored.
            if (e.ViewportWidthChange != 0 || e.ViewportHeightChange != 0 || e.ExtentHeightChange != 0)
                UpdateScrollFrame();
        }

        private void UpdateScrollClip()
        {
            if (_scroller == null)
                return;

            _scroller.Clip = Scrollable ? CreateScrollClip() : null;
        }

        /// <summary>
        /// Clips the visible viewport to a rounded rectangle and adds plain rectangles for any area
        /// to its right or below, where the scroll bars sit, so the bars are not cut by the
        /// corners. For example, 300x200 with a 283-wide viewport gives a rounded 283x200 area plus
        /// a 17x200 strip. Before layout the method returns null, meaning no clip.
        /// </summary>
        private Geometry CreateScrollClip()
        {
            double width = _scroller.ActualWidth;
            double height = _scroller.ActualHeight;
            if (width <= 0 || height <= 0)
                return null;

            double visibleWidth = _scroller.ViewportWidth > 0
                ? Math.Min(_scroller.ViewportWidth, width) : width;

            double visibleHeight = _scroller.ViewportHeight > 0
                ? Math.Min(_scroller.ViewportHeight, height) : height;

            GeometryGroup group = new GeometryGroup();
            group.Children.Add(GeometryHelper.CreateRoundedRectangleGeometry(
                new Rect(0, 0, visibleWidth, visibleHeight), CornerRadius));
            if (width > visibleWidth)
                group.Children.Add(new RectangleGeometry(new Rect(visibleWidth, 0, width - visibleWidth, height)));
            if (height > visibleHeight)
                group.Children.Add(new RectangleGeometry(new Rect(0, visibleHeight, width, height - visibleHeight)));

            return group;
        }

        /// <summary>
        /// Replaces the table with a single centred, wrapping message cell.
        /// </summary>
        private void SetGridToNonDataState(string message)
        {
            BaseControl.Columns = "*";
            BaseControl.Rows = "*";
            BaseControl.Children.Clear();

            TextBlock textBlock = new TextBlock
            {
                Text = message,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };

            System.Windows.Controls.Grid.SetColumn(textBlock, 0);
            System.Windows.Controls.Grid.SetRow(textBlock, 0);

            BaseControl.Children.Add(textBlock);
        }

        /// <summary>
        /// Restores the previous highlight, finds the tapped border's child index, converts it to a
        /// body row and column, raises CellTapped, then highlights the row and the cell.
        /// GetListElement runs first, so an unresolvable binding throws before anything is changed.
        /// </summary>
        private void OnBorderTapped(object sender, TappedRoutedEventArgs e)
        {
            // Get the data row.
            ListElement le = GetListElement();

            foreach (var border in _oldBackgrounds)
            {
                border.Key.Background = border.Value;
            }

            _oldBackgrounds.Clear();

            var selectedItem = sender as Border;
            int row = 0;
            int column = 0;
            DataRowColumn dataRowColumn = new DataRowColumn();
            for (int i = 0; i < BaseControl.Children.Count; i++)
            {
                if (BaseControl.Children[i] == selectedItem)
                {
                    // With a header and 3 columns, child index 7 gives row 7 / 3 - 1 = 1 and
                    // column 7 % 3 = 1.
                    row = i / _columns.Count;
                    if (ShowHeader)
                        row--;
                    column = i % _columns.Count;

                    if (!(selectedItem.Child is TextBlock tb))
                        break;

                    // The column name comes from the list element column that the configured
                    // column's data element names.
                    dataRowColumn = new DataRowColumn(le.Columns[_columns[column].DataElementName].Name, selectedItem, tb);
                    break;
                }
            }

            RaiseCellTapped(row, column, dataRowColumn);

            for (int i = 0; i < BaseControl.Children.Count; i++)
            {
                // The left side is the child's grid row. The right side turns the body row back
                // into it: row + 1 with a header, and row itself without one.
                if ((i / _columns.Count) == (row - (!ShowHeader ? 1 : 0) + 1))
                {
                    // Every recoloured cell, including the tapped one, is recorded here so the
                    // next tap restores its earlier background.
                    _oldBackgrounds.Add(BaseControl.Children[i] as Border, (BaseControl.Children[i] as Border).Background);

                    if (ActiveRow != null)
                        (BaseControl.Children[i] as Border).Background = ActiveRow;
                }
            }

            if (ActiveCell != null)
                selectedItem.Background = ActiveCell;
        }

        /// <summary>
        /// Produces the row-major value snapshot that is compared between refreshes. The first call
        /// builds _columnMapping. An unknown data element throws MessageException, and two columns
        /// naming the same element make Dictionary.Add throw.
        /// </summary>
        private List<string> CacheSource(ObjectElementCollection source)
        {
            if (_columnMapping == null)
            {
                _columnMapping = new Dictionary<string, Tuple<int, string>>();
                if (_columns == null)
                    return null;

                int colIndex = 0;
                foreach (var tgc in _columns)
                {
                    if (!_elementNameMapping.ContainsKey(tgc.DataElementName))
                    {
                        throw new MessageException("The data element '" + tgc.DataElementName + "' is not accessible in the data source. Please check the Table Grid definition.");
                    }

                    _columnMapping.Add(_elementNameMapping[tgc.DataElementName], new Tuple<int, string>(colIndex, tgc.Format));
                    colIndex++;
                }
            }

            List<string> cache = new List<string>();

            int rowIndex = 0;

            if (source == null)
                return cache;

            foreach (var row in source)
            {
                if (rowIndex >= MaxRows)
                    break;

                foreach (var colMapping in _columnMapping)
                {
                    // Matches the property by exact name, so case must agree. A missing property
                    // gives null, which is stored as an empty string.
                    object value = row.Properties.FirstOrDefault(r => r.Name.Equals(colMapping.Key))?.Value;

                    string valueToStore;
                    // IConvertible values are converted with the invariant culture, so the
                    // snapshot does not depend on the current culture.
                    valueToStore = value is IConvertible conv ? conv.ToString(CultureInfo.InvariantCulture) : value == null ? string.Empty : value.ToString();

                    // When the column has a format, the stored string is the formatted text, so
                    // format-equal values compare as unchanged.
                    if (colMapping.Value.Item2 != null)
                        valueToStore = FormatEngine.Convert(valueToStore, colMapping.Value.Item2);


                    cache.Add(valueToStore == null ? string.Empty : valueToStore);
                }

                rowIndex++;
            }

            return cache;
        }

        /// <summary>
        /// Walks the body cells row by row, skipping header children. Each TextBlock whose binding
        /// source is not the item now at that position is rebound to that item with the same path
        /// and format. This keeps cell count and layout when items are replaced or reordered.
        /// Errors are logged.
        /// </summary>
        private void UpdateControlBindings(ObjectElementCollection items)
        {
            try
            {
                int offset = ShowHeader ? _columns.Count : 0;

                int start = 0;
                int rowCount = 0;

                foreach (var row in items)
                {
                    if (rowCount >= MaxRows)
                        break;

                    for (int col = 0; col < _columns.Count; col++)
                    {
                        var go = (BaseControl.Children[start + offset] as Border).Child as TextBlock;
                        if (go != null)
                        {
                            var binding = BindingOperations.GetBinding(go, TextBlock.TextProperty);
                            if (binding is not null)
                            {
                                var param = binding.ConverterParameter as DataElementToFormattedStringConverterParameterInfo;
                                if (param != null)
                                {
                                    if (binding.Source != row)
                                    {
                                        // The binding path is mapped through the case-insensitive
                                        // name mapping before reading the item's property.
                                        string path = _elementNameMapping[binding.Path.Path];
                                        var de = row.Properties[path];
                                        Binding bind = new Binding(binding.Path.Path);
                                        bind.Source = row;
                                        bind.Converter = DataElementToFormattedStringConverter.Instance;
                                        bind.ConverterParameter = new DataElementToFormattedStringConverterParameterInfo()
                                        {
                                            DataElement = de,
                                            Format = param.Format,
                                        };
                                        go.SetBinding(TextBlock.TextProperty, bind);

                                    }
                                }
                            }
                        }

                        start++;
                    }

                    rowCount++;
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }
        }

        /// <summary>
        /// Copies the displayed text of the last _columns.Count children into the cache. With a
        /// header, 2 columns and 3 rows (8 children), children 6 and 7 go to cache indexes 4 and 5.
        /// </summary>
        private void UpdateCacheNewRowValues(List<string> cache)
        {
            try
            {
                int offset = ShowHeader ? _columns.Count : 0;

                int start = BaseControl.Children.Count;
                for (int i = start - _columns.Count; i < start; i++)
                {
                    var go = (BaseControl.Children[i] as Border).Child as TextBlock;
                    if (go != null)
                    {
                        cache[i - offset] = go.Text;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }

        }

        /// <summary>
        /// Compares entries pairwise in order and returns true at the first difference. When one
        /// list runs out, it returns false if all shared entries matched. Any exception, such as a
        /// null list, returns true so the caller refreshes.
        /// </summary>
        private bool ChangesHappend(List<string> newSource, List<string> oldSource)
        {
            try
            {
                int offset = ShowHeader ? _columns.Count : 0;

                int i = 0;
                foreach (var s in newSource)
                {
                    if (i >= oldSource.Count)
                        return false;

                    if (s != oldSource[i])
                        return true;

                    i++;
                }

                return false;
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
                return true; // If exception, we update the control.
            }

        }

        /// <summary>
        /// Regroups the existing body cells into rows without rebuilding, naming each cell by the
        /// key order of _columnMapping. Each row is paired with the source item at the same index,
        /// and DataRowLoaded is raised again for every row. Errors are logged.
        /// </summary>
        private void SimulateDataRowLoadedEvents(ObjectElementCollection source)
        {
            try
            {
                _cachedDataRowLoadedData = new List<Tuple<int, IList<DataRowColumn>, ObjectElementUserData>>();
                int i = 0;
                int currentRow = 0;
                int currentCol = 0;
                List<DataRowColumn> dataRowColumns = new List<DataRowColumn>();

                int offset = ShowHeader ? _columns.Count : 0;

                List<string> visibleColumns = _columnMapping.Keys.ToList();

                foreach (var child in BaseControl.Children)
                {
                    if (currentRow >= MaxRows)
                        break;

                    if (offset > 0)
                    {
                        offset--;
                        continue; // Don't metter with the Header
                    }

                    var cell = (child as Border).Child as TextBlock;
                    if (cell != null)
                    {
                        dataRowColumns.Add(new DataRowColumn(visibleColumns[currentCol], (Border)child, cell));
                    }

                    // A row is complete after every _columns.Count cells. With 3 columns this
                    // happens at i = 2, 5, 8, and currentCol goes back to 0 after the increment.
                    if (((i + 1) % _columns.Count) == 0)
                    {
                        _cachedDataRowLoadedData.Add(new Tuple<int, IList<DataRowColumn>, ObjectElementUserData>(currentRow, dataRowColumns, new Obdenix.Runtime.Scripting.ObjectElementUserData(source[currentRow])));

                        dataRowColumns = new List<DataRowColumn>();
                        currentRow++;
                        currentCol = -1;
                    }

                    currentCol++;

                    i++;
                }

                // Events are raised only when the number of collected rows equals min(Count,
                // MaxRows); otherwise the method calls itself and collects again from the start.
                int mr = source.Count > MaxRows ? MaxRows : source.Count;

                if (_cachedDataRowLoadedData != null && _cachedDataRowLoadedData.Count == mr)
                {
                    foreach (var d in _cachedDataRowLoadedData)
                        RaiseDataRowLoaded(d.Item1, d.Item2, d.Item3);
                }
                else
                    SimulateDataRowLoadedEvents(source);

            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }

        }

        /// <summary>
        /// Compares the rendered body row count, derived from the child count, with min(Count,
        /// MaxRows). A null or empty source, or no columns, always counts as changed, which forces
        /// a full rebuild or a message.
        /// </summary>
        private bool SourceStructureChanged(ObjectElementCollection source, out bool rowCountIncreasedByOne)
        {
            rowCountIncreasedByOne = false;

            if (source != null && source.Count > 0 && _columns.Count > 0)
            {
                int newRows = source.Count > MaxRows ? MaxRows : source.Count;
                int oldRows = (BaseControl.Children.Count - (ShowHeader ? (_columns.Count) : 0)) / _columns.Count;
                if ((oldRows + 1) == newRows)
                    rowCountIncreasedByOne = true;

                return newRows != oldRows;
            }

            return true;
        }
        #endregion

    }
}
