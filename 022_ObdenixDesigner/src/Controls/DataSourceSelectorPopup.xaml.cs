/*
 * A WPF user control whose popup lets the user pick a data source, and for list sources a column
 * and a row, then turns that choice into a binding string such as "{orders[2]...}" for its Value
 * property. Opening the popup parses the current Value into source name, row and column, fills the
 * selectors either from the active template's list columns or from the package data elements
 * filtered by allowed types, and preselects what matches. Each selection change or row edit
 * recomputes a pending value kept in private fields. Closing or unloading commits that value to
 * Value, ValueType and, by reflection, to the property named in TogglePopup. TogglePopup stores
 * the bound object before SetAllowedType runs, because a type-based filter reads from that object.
 */
using AutoCompleteTextBox = Obdenix.Designer.Controls.AutoCompleteTextBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Data.ObdenixHUBDataFilter;


namespace Obdenix.Designer.Controls
{
    /// <summary>
    ///     Interaction logic for DataSourceSelectorPopup.xaml
    /// </summary>
    public partial class DataSourceSelectorPopup : UserControl
    {
        /// <summary>
        /// Value holds the binding text being edited. ValueType holds its data type.
        /// EnableUseRowIndex shows or hides the row-index checkbox panel.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ValueTypeProperty;
        public static readonly DependencyProperty EnableUseRowIndexProperty;

        /// <summary>
        /// Both events bubble. The opened event is raised only when the normal data-source list is
        /// built, not in template mode.
        /// </summary>
        public static readonly RoutedEvent DataSourceSelectorPopupOpenedEvent;
        public static readonly RoutedEvent DataSourceSelectorPopupClosedEvent;

        /// <summary>
        /// Data types a source or column must have to be offered. An empty list means no type
        /// filtering in LoadData and LoadColumnsOfSelectedDataSource, and the element filter on
        /// open is skipped.
        /// </summary>
        private readonly List<DataElementInfoTypes> _allowedTypes = new List<DataElementInfoTypes>();

        /// <summary>
        /// Set by TogglePopup. UpdateBoundValue writes the committed Value into the property of
        /// this object that has exactly this name.
        /// </summary>
        private DataModels.ControlInfo _boundedObject;
        private string _boundedObjectPropertyName;
        /// <summary>
        /// Raw type text from SetAllowedType. "Columns" and "ColumnsAndVariables" hide the row
        /// input and drop the row part from the composed binding, and "Columns" also restricts
        /// sources to tabular ones with columns.
        /// </summary>
        private string _dataInfoType;

        /// <summary>
        /// When set, the template branch hides the source selector and the normal branch keeps only
        /// the four Obdenix element classes.
        /// </summary>
        private bool _ignoreDatasources;

        /// <summary>
        /// Pending commit state: null means nothing has been computed since the last commit, false
        /// means computed but nothing to write, and true means _pendingValue and _pendingValueType
        /// are ready for UpdateBoundValue.
        /// </summary>
        private string _pendingValue;
        private DataElementInfoTypes? _pendingValueType;
        private bool? _pendingUpdateValues;

        /// <summary>
        /// One-shot timers that move focus into an empty selector shortly after the popup opens.
        /// Each tick handler stops its timer and clears the field.
        /// </summary>
        private DispatcherTimer _focusTimerDataSourceList;
        private DispatcherTimer _focusTimerDataSourceColumns;

        /// <summary>
        /// The flag is re-read from ObjectContext on every access. The list info is cached only
        /// once a non-null value has been found, so a null result is queried again next time.
        /// </summary>
        private bool? _templateDesignerActive;
        private ListElementInfo _templateListElementInfo;

        /// <summary>
        /// Registers the dependency properties with change callbacks and the two routed events once
        /// per type.
        /// </summary>
        static DataSourceSelectorPopup()
        {
            ValueProperty = DependencyProperty.Register(
                "Value", typeof(string), typeof(DataSourceSelectorPopup), 
                new PropertyMetadata(null, OnValueChanged));
            ValueTypeProperty = DependencyProperty.Register(
                "ValueType", typeof(DataElementInfoTypes?), typeof(DataSourceSelectorPopup), 
                new PropertyMetadata(null, OnValueTypeChanged));
            EnableUseRowIndexProperty = DependencyProperty.Register(
                "EnableUseRowIndex", typeof(bool), typeof(DataSourceSelectorPopup), 
                new PropertyMetadata(false, OnEnableUseRowIndexChanged));

            DataSourceSelectorPopupOpenedEvent = EventManager.RegisterRoutedEvent(
                "DataSourceSelectorPopupOpened",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DataSourceSelectorPopup));

            // The closed event uses its own handler type so that listeners receive
            // DataSourceSelectorPopupClosedEventArgs carrying UpdateValues.
            DataSourceSelectorPopupClosedEvent = EventManager.RegisterRoutedEvent(
                "DataSourceSelectorPopupClosed",
                RoutingStrategy.Bubble,
                typeof(DataSourceSelectorPopupClosedHandler),
                typeof(DataSourceSelectorPopup));
        }

        /// <summary>
        /// Data is loaded on Loaded. Unloaded commits any pending value and releases the
        /// autocomplete boxes.
        /// </summary>
        public DataSourceSelectorPopup()
        {
            InitializeComponent();
            Loaded += DataSourceSelectorPopup_Loaded;
            Unloaded += DataSourceSelectorPopup_Unloaded;
        }

        /// <summary>
        /// Only sets IsOpen when the popup is open, so calling this on a closed popup changes
        /// nothing.
        /// </summary>
        public void ClosePopup()
        {
            if (DataSourceSelectionPopup.IsOpen)
            {
                DataSourceSelectionPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// When true, every template-designer branch is bypassed and the normal data-source
        /// selection is used, even inside the template designer.
        /// </summary>
        public bool IgnoreTemplateDesignerActivity { get; set; }

        /// <summary>
        /// When set, template mode builds the pending value by calling this with the template list
        /// name, row 0 and the chosen column name, instead of composing the string itself.
        /// </summary>
        public Func<string, int, string, string> ValueTemplateFormatHandler { get; set; }

        /// <summary>
        /// When set and template mode applies, this splits a parsed binding Value into source name,
        /// row and column for preselection on open.
        /// </summary>
        public Func<string, Tuple<string, int, string>> DataBindingTemplateParserHandler { get; set; }

        public Popup PopupControl => DataSourceSelectionPopup;

        /// <summary>
        /// Read fresh from ObjectContext on every access, defaulting to false, so switching
        /// designers is picked up without recreating the control.
        /// </summary>
        public bool TemplateDesignerActive
        {
            get
            {
                _templateDesignerActive = ObjectContext.Get(ObjectContextID.TemplateDesignerActive, false);
                return _templateDesignerActive.Value;
            }
        }

        /// <summary>
        /// The template's list element, whose columns feed the column selector in template mode.
        /// </summary>
        private ListElementInfo TemplateListElementInfo
        {
            get
            {
                if (_templateListElementInfo != null)
                {
                    return _templateListElementInfo;
                }

                _templateListElementInfo = ObjectContext.Get<ListElementInfo>(ObjectContextID.TemplateDesignerSource, null);
                return _templateListElementInfo;
            }
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataSourceSelectorPopup)d).OnValueChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnValueChanged(string oldValue, string newValue)
        {
        }

        public DataElementInfoTypes? ValueType
        {
            get => (DataElementInfoTypes?)GetValue(ValueTypeProperty);
            set => SetValue(ValueTypeProperty, value);
        }

        private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataSourceSelectorPopup)d).OnValueTypeChanged((DataElementInfoTypes?)e.OldValue, (DataElementInfoTypes?)e.NewValue);
        }

        private void OnValueTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
        {
        }

        public bool EnableUseRowIndex
        {
            get => (bool)GetValue(EnableUseRowIndexProperty);
            set => SetValue(EnableUseRowIndexProperty, value);
        }

        private static void OnEnableUseRowIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataSourceSelectorPopup)d).OnEnableUseRowIndexChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Shows the row-index panel only while the property is true.
        /// </summary>
        private void OnEnableUseRowIndexChanged(bool oldValue, bool newValue)
        {
            UseRowIndexPanel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When the selected source has this name, SetUseRowIndexCheckbox forces the checkbox on
        /// and disables it.
        /// </summary>
        public string ForceUseRowIndexDataSourceName { get; set; }

        /// <summary>
        /// Source preselected by SetDefaultDataSource when the incoming value holds no usable
        /// binding.
        /// </summary>
        public string DefaultDataSourceName { get; set; }

        /// <summary>
        /// A data element not yet in the package. GetElements adds it, or swaps it in for an
        /// element with the same name compared without case.
        /// </summary>
        public DataElementInfo ExternalDataSource { get; set; }

        /// <summary>
        /// Checkbox state applied together with the default data source when EnableUseRowIndex is
        /// true.
        /// </summary>
        public bool IsRowIndexSelectedByDefault { get; set; }

        public event RoutedEventHandler DataSourceSelectorPopupOpened
        {
            add => AddHandler(DataSourceSelectorPopupOpenedEvent, value);
            remove => RemoveHandler(DataSourceSelectorPopupOpenedEvent, value);
        }

        public event DataSourceSelectorPopupClosedHandler DataSourceSelectorPopupClosed
        {
            add => AddHandler(DataSourceSelectorPopupClosedEvent, value);
            remove => RemoveHandler(DataSourceSelectorPopupClosedEvent, value);
        }

        /// <summary>
        /// Items for the source selector. Each normal open clears it and fills it with new
        /// DataSourceBinding objects, so any cached column lists last only one session.
        /// </summary>
        public ObservableCollection<DataSourceBinding> DataSourceList { get; } = new ObservableCollection<DataSourceBinding>();

        /// <summary>
        /// Commits without raising the closed event. When nothing is pending, the pending value is
        /// not recomputed here.
        /// </summary>
        private void DataSourceSelectorPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            // Speichernutzung: Beim Schliessen den PendingState löschen! (Wir wollen niht, dass die Objekte noch hängen bleiben...)
            if (_pendingUpdateValues != null) UpdateBoundValue(false);

            // Cleanup before Popup dies. This is necessary cause the Popup has overlayed resouces for datatemplate
            // which blocks the release of the AutoCompleteTextBox-control. 
            CmbDataSourceSelector.CleanupAndDispose();
            CmbDataSourceColumnSelector.CleanupAndDispose();
        }

        /// <summary>
        /// Fills the selectors as soon as the control is in the tree, so AutoCompleteSource is set
        /// before the popup first opens.
        /// </summary>
        private void DataSourceSelectorPopup_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, e.g. "a" or "-". The text "index"
        /// reaches the box only when set from code.
        /// </summary>
        private void TxtSourceRow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]"); //regex that matches disallowed text
            e.Handled = regex.IsMatch((e.Text));
        }

        /// <summary>
        /// Template mode shows only the column selector, fed with the template list's columns;
        /// otherwise the source selector is bound to DataSourceList. Template mode needs
        /// TemplateListElementInfo to be available, because its Columns are read without a null
        /// check.
        /// </summary>
        public void LoadData()
        {
            if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity)
            {
                CmbDataSourceSelector.Visibility = Visibility.Collapsed;
                TxtSourceRow.Visibility = LblSourceRow.Visibility = Visibility.Collapsed;
                CmbDataSourceColumnSelector.Visibility = Visibility.Visible;

                var list = new List <DataSourceColumnBinding>();
                // With allowed types, only columns of those types are offered; with none, every
                // column is offered.
                if (_allowedTypes is
                    { Count: > 0 }
                )
                {
                    foreach (var column in TemplateListElementInfo.Columns)
                    {
                        if (!_allowedTypes.Contains(column.DataType))
                        {
                            continue;
                        }

                        list.Add(new DataSourceColumnBinding
                        {
                            Name = column.Name,
                            DataType = column.DataType
                        });
                    }
                }
                else
                {
                    foreach (var column in TemplateListElementInfo.Columns)
                    {
                        list.Add(new DataSourceColumnBinding
                        {
                            Name = column.Name,
                            DataType = column.DataType
                        });
                    }
                }

                // A new list is assigned on each call, so stale columns from an earlier template
                // are dropped.
                CmbDataSourceColumnSelector.AutoCompleteSource = list;
            }
            else
            {
                CmbDataSourceSelector.AutoCompleteSource = DataSourceList;
            }
        }

        /// <summary>
        ///     This is called everytime the Popup is displayed.
        /// </summary>
        private void DataSourceSelectionPopup_Opened(object sender, EventArgs e)
        {
            // Parses Value into source, row and column, rebuilds the selectors, preselects
            // matching entries, may schedule focus, and finally records the pending value.
            UpdatePasteBindingButtonState();

            var useRowIndex = false;
            var rowIndex = 0;
            string bindingDataSourceColumnName = null;
            string bindingDataSourceName = null;

            // A null result means Value is not a designer binding.
            var isDesignerBindingValue = DesignerBinding.Parse(Value, true);
            // Example: "{orders[index].total}" does not parse, so it is parsed again as
            // "{orders[0].total}", and useRowIndex later ticks the checkbox, which shows "index"
            // again.
            if (isDesignerBindingValue == null 
                && EnableUseRowIndex 
                && Value.IsNotNullOrWhiteSpace())
            {
                // Wir wollen [index] in den DesignerBindings gar nicht mehr verwenden, aber
                // wir behandeln es einfach wie ein numerisches Binding, und fügen es deshalb temporär ein,
                // damit wir den Value zerlegen können.
                isDesignerBindingValue = DesignerBinding.Parse(Value.Replace("[index]", "[0]"), true);
                useRowIndex = true;
            }

            // Local copy that the template branch may rewrite; the emptiness check near the end
            // uses this copy, not Value.
            var value = Value;
            var isTemplateValue = false;

            // In the template designer a column reference has the form "{Price}"; with a template
            // list named "Items" it becomes "{Items[0].Price}" so the shared parser yields row 0
            // and column "Price".
            if (TemplateDesignerActive && isDesignerBindingValue == null)
            {
                if (Value?.StartsWith("{") ?? false)
                {
                    if (Value?.EndsWith("}") ?? false)
                    {
                        value = value.TrimStart('{')
                            .TrimEnd('}');
                        
                        value = "{" + TemplateListElementInfo?.Name + "[0]." + value + "}";
                        
                        // Element name and path are read as in the non-template branch below,
                        // so the source name comes from ElementName and the column from
                        // Path.
                        isDesignerBindingValue = DesignerBinding.Parse(value, true);
                        rowIndex = isDesignerBindingValue.Index;
                        bindingDataSourceColumnName = isDesignerBindingValue.Path;
                        bindingDataSourceName = isDesignerBindingValue.ElementName;
                        isTemplateValue = true;
                    }
                }
            }

            // Values that already parsed as full bindings; a template parser handler, if present,
            // takes priority in template mode.
            if (!isTemplateValue && isDesignerBindingValue != null)
            {
                if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity &&
                    DataBindingTemplateParserHandler != null)
                {
                    var templateBinding = DataBindingTemplateParserHandler(Value);

                    rowIndex = templateBinding.Item2;
                    bindingDataSourceColumnName = templateBinding.Item3;
                    bindingDataSourceName = templateBinding.Item1;
                }
                else
                {
                    rowIndex = isDesignerBindingValue.Index;
                    bindingDataSourceColumnName = isDesignerBindingValue.Path;
                    bindingDataSourceName = isDesignerBindingValue.ElementName;
                }
            }

            // A binding counts as complete only with a source name, a column name and a row of
            // zero or more; a bare "{source}" fails this test and is handled by the branch
            // below that takes a value without column binding.
            var hasValidBinding = !string.IsNullOrEmpty(bindingDataSourceName)
                                  && !string.IsNullOrEmpty(bindingDataSourceColumnName)
                                  && rowIndex >= 0;

            // Wenn wir im TemplateDesigner sind, wollen wir eine Liste anzeigen, die nur Spalten aus der Datenquelle des
            // ListView-Objekts, an die die Vorlage gebunden ist, enthält ("Colors").
            if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity)
            {
                // Without data sources, a template with no columns shows the not-found message
                // instead of an empty selector.
                if (_ignoreDatasources)
                {
                    // In diesem Fall müssen nur alle Spalten der Datenquellen des ListView-Objekts angezeigt werden.
                    CmbDataSourceSelectorBlock.Visibility = Visibility.Collapsed;

                    if (CmbDataSourceColumnSelector.AutoCompleteSource.Cast<DataSourceColumnBinding>().Any() == false)
                    {
                        // Es liegt kein Daten-Element in der aktuellen Vorlage (keine Spalten im List-Element) vor.
                        CmbDataSourceColumnSelector.Visibility = Visibility.Collapsed;
                        NoSourceFoundMessageBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CmbDataSourceColumnSelector.Visibility = Visibility.Visible;
                        NoSourceFoundMessageBlock.Visibility = Visibility.Collapsed;
                        if (string.IsNullOrEmpty(bindingDataSourceColumnName) == false)
                        {
                            // Column names are matched without regard to case; no match clears the
                            // selection.
                            var columnBinding = CmbDataSourceColumnSelector.AutoCompleteSource.Cast<DataSourceColumnBinding>().FirstOrDefault(a => a.Name.Equals(bindingDataSourceColumnName, StringComparison.InvariantCultureIgnoreCase));
                            CmbDataSourceColumnSelector.SelectedItem = columnBinding; 
                            // Der Popup scheint beim Schließen der Datenquelle und wieder öffnen nicht das Binding zu selektieren.                    
                        }
                    }                  
                }
                else
                {
                    // With data sources allowed, the column is preselected when known and cleared
                    // otherwise, and the not-found message stays hidden either way.
                    if (string.IsNullOrEmpty(bindingDataSourceColumnName) == false)
                    {
                        var columnBinding = CmbDataSourceColumnSelector.AutoCompleteSource.Cast<DataSourceColumnBinding>().FirstOrDefault(a => a.Name.Equals(bindingDataSourceColumnName, StringComparison.InvariantCultureIgnoreCase));
                        CmbDataSourceColumnSelector.SelectedItem = columnBinding;
                        NoSourceFoundMessageBlock.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        CmbDataSourceColumnSelector.SelectedItem = null;
                        NoSourceFoundMessageBlock.Visibility = Visibility.Collapsed;
                    }

                }
                CmbDataSourceSelectorBlock.Visibility = Visibility.Visible;
            }
            else
            {
                // Rebuilt from scratch on every normal open so newly created or renamed elements
                // appear.
                DataSourceList.Clear();

                // GetElements returns a new list, so the RemoveAll calls below do not touch the
                // package's own collection.
                var elements = GetElements();

                // According to DataElementInfoTypes filter using other dataTypes than the given one (e.g. for many 
                // properties of the image control the types are not properly reflected.
                if (_allowedTypes.Any())
                {
                    // && binds tighter than ||, so an element is dropped when it is a non-tabular
                    // element of a disallowed type, a tabular element with no allowed column, or
                    // any non-tabular or columnless element while _dataInfoType is "Columns".
                    // Example: with only Number allowed, a string variable and a list whose
                    // columns are all String are both removed.
                    elements.RemoveAll(x => x.GetElementCategory() != DataElementInfoCategories.Tabular && 
                                            _allowedTypes.IndexOf(x.GetElementType()) < 0 ||
                                            x.GetElementCategory() == DataElementInfoCategories.Tabular &&
                                            ((ListElementInfo)x).Columns.Where(i => _allowedTypes.IndexOf(i.DataType) >= 0).Any() == false ||
                                            _dataInfoType == "Columns" &&
                                            (x.GetElementCategory() != DataElementInfoCategories.Tabular ||
                                             ((ListElementInfo)x).Columns.Any() == false));
                }
                
                // Compares exact runtime types, so subclasses of these four classes are removed as
                // well.
                if (_ignoreDatasources)
                {
                    elements.RemoveAll(x => x.GetType() != typeof(ObdenixListElementInfo) &&
                                            x.GetType() != typeof(ObdenixStringElementInfo) &&
                                            x.GetType() != typeof(ObdenixBooleanElementInfo) &&
                                            x.GetType() != typeof(ObdenixNumberElementInfo));
                }

                // Sources are listed by name. Lists without columns are skipped, and list entries
                // get no data type because their columns are loaded later by
                // LoadColumnsOfSelectedDataSource.
                foreach (var element in elements.OrderBy(v => v.Name))
                {
                    var listElementInfo = element as ListElementInfo;

                    if (listElementInfo != null)
                    {
                        if (listElementInfo.Columns.Count > 0)
                        {
                            var listElementBinding = new DataSourceBinding();
                            listElementBinding.IsListType = true;
                            listElementBinding.Name = listElementInfo.Name;
                            DataSourceList.Add(listElementBinding);
                        }
                    }
                    else
                    {
                        var elementBinding = new DataSourceBinding();
                        elementBinding.Name = element.Name;
                        elementBinding.DataType = element.GetElementType();
                        DataSourceList.Add(elementBinding);
                    }
                }

                // Raised after the list is filled but before any preselection, so listeners see
                // the full source list.
                var ev = new RoutedEventArgs(DataSourceSelectorPopupOpenedEvent);
                RaiseEvent(ev);

                // The column selector starts hidden and empty; the branches below show and fill it
                // again only when a list binding is restored.
                CmbDataSourceColumnSelector.Visibility = Visibility.Collapsed;
                CmbDataSourceColumnSelector.SelectedItem = null;

                // Für die Datenangabe der Tabelle brauchen wir die Zeilenangabe nicht (die einzelnen Columnbindings enthalten die Zeilenangaben selbst). 
                SourceRowPanel.Visibility = _dataInfoType == "Columns" ||
                                            _dataInfoType == "ColumnsAndVariables"
                    ? Visibility.Collapsed
                    : Visibility.Visible;

                // String.Equals with a null argument returns false, so a Value without a source
                // name never finds a match here.
                var currentDataSourceBinding = CmbDataSourceSelector.AutoCompleteSource.Cast<DataSourceBinding>().FirstOrDefault(a => a.Name.Equals(bindingDataSourceName, StringComparison.InvariantCultureIgnoreCase));

                // Three outcomes: a complete binding, or Columns mode, with a known source
                // restores source, row and column; a known source name alone selects that source
                // unless it is a list; anything else clears the choice and tries the default
                // source.
                if ((hasValidBinding || _dataInfoType == "Columns") && currentDataSourceBinding != null)
                {
                    // In labels only BindingToPath with element name and column name makes sense.
                    // e.g. "datasource[0].columnOne"
                    CmbDataSourceColumnSelector.Visibility = Visibility.Visible;

                    CmbDataSourceSelector.SelectedItem = currentDataSourceBinding;
                    // Writes e.g. "3" for row 3. For "[index]" values, the checkbox call below
                    // replaces it with "index".
                    TxtSourceRow.Text = rowIndex + string.Empty;

                    if (useRowIndex)
                    {
                        SetUseRowIndexCheckbox(true);
                    }

                    var columnBinding = CmbDataSourceColumnSelector.AutoCompleteSource.Cast<DataSourceColumnBinding>().FirstOrDefault(a => a.Name.Equals(bindingDataSourceColumnName, StringComparison.InvariantCultureIgnoreCase));

                    if (columnBinding != null)
                        CmbDataSourceColumnSelector.SelectedItem = columnBinding;
                }
                else if (!string.IsNullOrEmpty(bindingDataSourceName) && currentDataSourceBinding != null)
                {
                    // The incoming value should be without column binding. E.g. {datasource}
                    CmbDataSourceSelector.SelectedItem = currentDataSourceBinding.IsListType ? null : currentDataSourceBinding;
                }
                else
                {
                    // Row resets to "0" so a later list selection starts at the first row.
                    CmbDataSourceSelector.SelectedItem = null;
                    TxtSourceRow.Text = "0";

                    // if bindingDataSourceColumnName is empty or whitespace,
                    // try to get the defaultDataSource (if there is one)
                    SetDefaultDataSource();
                }

                // An empty list after filtering hides the selector and shows the not-found
                // message.
                if (DataSourceList.Count == 0)
                {
                    CmbDataSourceSelectorBlock.Visibility = Visibility.Collapsed;
                    NoSourceFoundMessageBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    CmbDataSourceSelectorBlock.Visibility = Visibility.Visible;
                    NoSourceFoundMessageBlock.Visibility = Visibility.Collapsed;
                }
            }

            // For an empty value, focus goes to whichever selector is visible and still
            // unselected. It is delayed 200 ms at ContextIdle priority so the popup has finished
            // opening first.
            if (value.IsNullOrEmpty())
            {
                if (CmbDataSourceSelector.Visibility == Visibility.Visible)
                {
                    if (CmbDataSourceSelector.AutoCompleteSource != null && CmbDataSourceSelector.SelectedItem == null)
                    {
                        _focusTimerDataSourceList = new DispatcherTimer(DispatcherPriority.ContextIdle);
                        _focusTimerDataSourceList.Interval = TimeSpan.FromMilliseconds(200);
                        _focusTimerDataSourceList.Tick += OnFocusTimerDataSourceListTick;
                        _focusTimerDataSourceList.Start();
                    }
                }
                else if (CmbDataSourceColumnSelector.Visibility == Visibility.Visible)
                {
                    if (CmbDataSourceColumnSelector.AutoCompleteSource != null && CmbDataSourceColumnSelector.SelectedItem == null)
                    {
                        _focusTimerDataSourceColumns = new DispatcherTimer(DispatcherPriority.ContextIdle);
                        _focusTimerDataSourceColumns.Interval = TimeSpan.FromMilliseconds(200);
                        _focusTimerDataSourceColumns.Tick += OnFocusTimerDataSourceColumnsTick;
                        _focusTimerDataSourceColumns.Start();
                    }
                }
            }

            // Copy is enabled only when a source or a visible column is selected.
            UpdateCopyBindingButtonState();

            // Es wird immer ein Value berechnet, d.h. es kann sein, dass ein identischer Wert selectiert wird, und somit
            // wird das Value auf einen Standardwert gesetzt.
            RecordPendingValue();
        }

        /// <summary>
        /// Preselects the named default source, matched without regard to case, if it is in the
        /// selector, and applies IsRowIndexSelectedByDefault when the row-index feature is on.
        /// </summary>
        private void SetDefaultDataSource()
        {
            if (DefaultDataSourceName.IsNotNullOrWhiteSpace())
            {
                if (CmbDataSourceSelector?.AutoCompleteSource != null
                    && CmbDataSourceColumnSelector != null)
                {
                    var defaultDataSourceBinding = CmbDataSourceSelector.AutoCompleteSource
                                                                        .Cast<DataSourceBinding>()
                                                                        .FirstOrDefault(b => b.Name.Equals(DefaultDataSourceName, StringComparison.InvariantCultureIgnoreCase));
                    if (defaultDataSourceBinding != null)
                    {
                        CmbDataSourceSelector.SelectedItem = defaultDataSourceBinding;
                    }

                    if (EnableUseRowIndex)
                    {
                        SetUseRowIndexCheckbox(IsRowIndexSelectedByDefault);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the package's data elements into a new list and adds or replaces the external
        /// data source, so callers can filter or edit it freely.
        /// </summary>
        private List<DataElementInfo> GetElements()
        {
            var elements = MainWindow.Current.ViewModel.Package.Data.Elements.ToList();
            AddDataSourcesWhichAreInCreationProcess(elements);
            return elements;
        }

        /// <summary>
        /// Matches by name without regard to case: an existing element is replaced in place and
        /// keeps its position; otherwise the external source is appended only if its name is not
        /// blank.
        /// </summary>
        private void AddDataSourcesWhichAreInCreationProcess(List<DataElementInfo> elements)
        {
            // ExternalDataSource ersetzt die DataSource aus der Liste, damit wir auch 
            //           die neu erstellte DataSource noch angezeigt bekommen!
            if (ExternalDataSource == null)
                return;

            var dataSource = elements.FirstOrDefault(p => p.Name.Equals(ExternalDataSource.Name, StringComparison.InvariantCultureIgnoreCase));

            if (dataSource == null)
            {
                // Die DS ist neu der Name nicht leer? Ansonsten ensteht ein DS Element ohne Namen!
                if (ExternalDataSource.Name.IsNotNullOrWhiteSpace())
                    elements.Add(ExternalDataSource);
            }
            else
            {
                // Guards against IndexOf not finding the element, which would give -1.
                var dataSourceIndex = elements.IndexOf(dataSource); 
                if (dataSourceIndex >= 0)
                    elements[dataSourceIndex] = ExternalDataSource;
            }
        }

        /// <summary>
        /// Stops and releases the timer before focusing, so the focus move happens only once.
        /// </summary>
        private void OnFocusTimerDataSourceListTick(object sender, EventArgs e)
        {
            _focusTimerDataSourceList.Stop();
            _focusTimerDataSourceList = null;

            CmbDataSourceSelector.Focus();
        }

        /// <summary>
        /// Same one-shot pattern for the column selector.
        /// </summary>
        private void OnFocusTimerDataSourceColumnsTick(object sender, EventArgs e)
        {
            _focusTimerDataSourceColumns.Stop();
            _focusTimerDataSourceColumns = null;

            CmbDataSourceColumnSelector.Focus();
        }

        /// <summary>
        /// A new source means new columns, a new copy state and a new pending value, in that order,
        /// so the pending value sees the refreshed column selection.
        /// </summary>
        private void OnSourceListSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadColumnsOfSelectedDataSource();
            UpdateCopyBindingButtonState();
            RecordPendingValue();
        }

        /// <summary>
        /// Hides the column selector unless a list source is selected, builds that source's column
        /// list once and caches it on the DataSourceBinding, then selects its first column.
        /// </summary>
        private void LoadColumnsOfSelectedDataSource()
        {
            DataSourceBinding dataSourceBinding = null;

            CmbDataSourceColumnSelector.Visibility = Visibility.Collapsed;

            if (CmbDataSourceSelector.SelectedItem == null)
            {
                return;
            }

            dataSourceBinding = CmbDataSourceSelector.SelectedItem as DataSourceBinding;

            if (dataSourceBinding.IsListType)
            {
                CmbDataSourceColumnSelector.Visibility = Visibility.Visible;
            }
            else
            {
                return;
            }

            // The cache lives on the binding object, so it is rebuilt only after DataSourceList is
            // refilled on the next open.
            if (dataSourceBinding.Columns == null)
            {
                dataSourceBinding.Columns = new List<DataSourceColumnBinding>();

                foreach (var columnInfo in
                    (GetElements().FirstOrDefault(a => a.Name.Equals(dataSourceBinding.Name, StringComparison.InvariantCultureIgnoreCase) &&
                                                a is ListElementInfo) as ListElementInfo).Columns)
                {
                    // Same filter as elsewhere: no allowed types means every column; otherwise
                    // only matching data types.
                    if (_allowedTypes.Count == 0 || _allowedTypes.IndexOf(columnInfo.DataType) >= 0)
                    {
                        dataSourceBinding.Columns.Add(new DataSourceColumnBinding
                        {
                            Name = columnInfo.Name,
                            DataType = columnInfo.DataType
                        });
                    }
                }
            }

            CmbDataSourceColumnSelector.AutoCompleteSource = dataSourceBinding.Columns;
            CmbDataSourceColumnSelector.SelectedItem = dataSourceBinding.Columns[0];

            // Changing the source resets the checkbox to unchecked, unless the forced source name
            // applies.
            if (EnableUseRowIndex)
            {
                SetUseRowIndexCheckbox(false);
            }
        }

        /// <summary>
        /// Commits the pending value and raises the closed event with the outcome.
        /// </summary>
        private void DataSourceSelectionPopup_Closed(object sender, EventArgs e)
        {
            UpdateBoundValue(true);
        }

        /// <summary>
        /// While the popup is closed with the source selector visible and its text blank, no
        /// pending value is recorded, so the previous pending state stays unchanged.
        /// </summary>
        private void RecordPendingValue()
        {
            if (!DataSourceSelectionPopup.IsOpen && CmbDataSourceSelector.Visibility == Visibility.Visible &&
                    CmbDataSourceSelector.Text.IsNullOrWhiteSpace())
            {
                // Zugegriffen auf Properties, wenn noch kein Wert ausgewählt wurde, lieber abbrechen, da es ggf. eine ungültige Referenz
                // auflösen will (_boundedObject)!
                return;
            }

            ComputePendingValue();
        }

        /// <summary>
        /// Builds the binding string from the current selections. Sets _pendingUpdateValues to
        /// false when the selection cannot form one, and to true when _pendingValue and
        /// _pendingValueType are ready.
        /// </summary>
        private void ComputePendingValue()
        {
            var dataSourceBinding = CmbDataSourceSelector.SelectedItem as DataSourceBinding;
            var dataSourceColumnBinding = CmbDataSourceColumnSelector.SelectedItem as DataSourceColumnBinding;

            // Template mode takes over whenever a column is selected; the source selector is not
            // used there.
            if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity && dataSourceColumnBinding != null)
            {
                var templateListElementInfo = TemplateListElementInfo;
                
                // Without a template list and outside the sub-designer, there is nothing to bind
                // to, so nothing will be committed.
                if (templateListElementInfo == null 
                    && ObjectContext.Get(ObjectContextID.TemplateDesignerSubDes, false) == false)
                {
                    _pendingUpdateValues = false;
                    return;
                }

                if (ValueTemplateFormatHandler != null)
                {
                    _pendingValue = ValueTemplateFormatHandler(templateListElementInfo.Name, 0, dataSourceColumnBinding.Name);
                }
                else
                {
                    // The row comes from the designer context rather than from the row box,
                    // defaulting to 0.
                    var srcIdx = ObjectContext.Get(ObjectContextID.TemplateDesignerSrcIdx, 0);

                    if (ObjectContext.Get(ObjectContextID.TemplateDesignerSubDes, false))
                    {
                        // Dieser Fall sollte eigentlich nie auftreten, denn wenn man im SubDesigner ist, 
                        // sollte man nur die Daten der Vorlage anzeigen. Tut er aber. Für diesen Fall behandle 
                        // ich ihn aber auch hier. Entsprechend mit DesignerBinding, das am Ende rauskommt.
                        var templateDesignerModel = ObjectContext.Get<ControlInfo>(ObjectContextID.TemplateDesignerSModel, null);

                        string dataSource = null;

                        if (templateDesignerModel is ListView2Info listModel)
                        {
                            dataSource = listModel.Source;
                        }
                        else if (templateDesignerModel is TileView2Info tileModel)
                        {
                            dataSource = tileModel.Source;
                        }

                        // Reuses the list or tile view's own Source binding and swaps in the
                        // context row and the chosen column. A missing or unparsable source gives
                        // an empty value, which is still committed.
                        var binding = DesignerBinding.Parse(dataSource, false);

                        if (binding != null)
                        {
                            binding.SetIndex(srcIdx);
                            binding.SetPath(dataSourceColumnBinding.Name);
                            _pendingValue = binding.ToDesignerBindingString();
                        }
                        else
                        {
                            _pendingValue = string.Empty;
                        }
                    }
                    else
                    {
                        // Example: list "Items", row 1 and column "Price" give "{Items[1]"
                        // followed by the accessor text for "Price" and a closing brace.
                        _pendingValue = 
                            "{" + 
                            templateListElementInfo.Name + 
                            "[" + 
                            srcIdx + 
                            "]" + 
                            DesignerBinding.FormatColumnAccessor(dataSourceColumnBinding.Name) + 
                            "}";
                    }
                }
                
                _pendingValueType = dataSourceColumnBinding.DataType;
                _pendingUpdateValues = true;
                return;
            }

            // Without a chosen source there is nothing to commit.
            if (dataSourceBinding == null)
            {
                _pendingUpdateValues = false;
                return;
            }

            if (dataSourceBinding.IsListType && dataSourceColumnBinding == null)
            {
                // The value of a List type data source could only be set if a column is also selected.
                _pendingUpdateValues = false;
                return;
            }

            // A blank row box counts as row 0. With the checkbox ticked the text is "index", so
            // the value becomes "{name[index]...}".
            var rowNo = TxtSourceRow.Text.Trim();
            rowNo = rowNo.IsNotNullOrEmpty() ? rowNo : "0";

            // Plain variables become "{name}" and keep their own data type. List sources take the
            // type of the chosen column.
            if (dataSourceBinding.IsListType == false)
            {
                _pendingValue = "{" + dataSourceBinding.Name + "}";
                _pendingValueType = dataSourceBinding.DataType;
            }
            else
            {
                // Die Zeile wird bei einer Tabelle nicht benötigt!
                if (_dataInfoType == "Columns" || _dataInfoType == "ColumnsAndVariables")
                {
                    // Columns modes bind a whole column, so the row part is left out.
                    _pendingValue = "{{{0}{1}}}".ReplaceWith(dataSourceBinding.Name, DesignerBinding.FormatColumnAccessor(dataSourceColumnBinding.Name));
                }
                else
                {
                    _pendingValue = "{" + dataSourceBinding.Name + "[" + rowNo + "]" + DesignerBinding.FormatColumnAccessor(dataSourceColumnBinding.Name) + "}";
                }

                _pendingValueType = dataSourceColumnBinding.DataType;
            }

            _pendingUpdateValues = true;
        }

        /// <summary>
        /// Commits the pending value to Value, ValueType and the bound object's property, then
        /// clears the pending state. The closed event is raised only when asked.
        /// </summary>
        private void UpdateBoundValue(bool raiseClosedEvent)
        {
            // If nothing has been recorded since the last commit, the value is computed from the
            // current selections now.
            if (_pendingUpdateValues == null)
            {
                ComputePendingValue();
            }

            // A still-undecided state counts as "do not update".
            var updateValues = _pendingUpdateValues.GetValueOrDefault();

            if (updateValues)
            {
                Value = _pendingValue;
                ValueType = _pendingValueType;

                // The property is found by exact, case-sensitive name among the object's public
                // properties, and receives the binding text as a string.
                if (_boundedObject != null && _boundedObjectPropertyName.IsNotNullOrEmpty())
                {
                    // The property is identified with a standard filter
                    // based on the "_boundedObjectPropertyName":
                    var boundPropertyInfo = _boundedObject.GetType().GetProperties()
                                                    .Where(prop => prop.Name.Equals(_boundedObjectPropertyName))
                                                    .FirstOrDefault();

                    boundPropertyInfo.SetValue(_boundedObject, Value);
                }
            }

            // Clearing the flag makes the next commit recompute from the selections instead of
            // reusing a stale value.
            _pendingUpdateValues = null;

            // The unload and paste paths commit silently; only a real close notifies listeners.
            if (raiseClosedEvent)
            {
                var ev = new DataSourceSelectorPopupClosedEventArgs(DataSourceSelectorPopupClosedEvent)
                {
                    UpdateValues = updateValues
                };
                RaiseEvent(ev);
            }
        }
        
        /// <summary>
        ///     Opens the popup for the given property of the bound control info object.
        /// </summary>
        /// <param name="boundedObject"></param>
        /// <param name="boundedObjectPropertyName"></param>
        internal void TogglePopup(ControlInfo boundedObject, string boundedObjectPropertyName)
        {
            // The object must be stored before SetAllowedType, because a "TypeBasedFilter" type
            // reads another property of this object.
            _boundedObject = boundedObject;
            _boundedObjectPropertyName = boundedObjectPropertyName;
            // Exact, case-sensitive name match. When the property is not found, Value becomes null
            // and no filter attribute is read.
            var prop = boundedObject.GetType().GetProperties().FirstOrDefault(p => p.Name.Equals(boundedObjectPropertyName));
            Value = prop?.GetValue(boundedObject)?.ToString();

            // The property's ControlPropertiesDialogAttribute supplies the type filter and the
            // data-source flag.
            var propAttribute = prop?.GetCustomAttributes(true).OfType<ControlPropertiesDialogAttribute>().FirstOrDefault();
            SetAllowedType(propAttribute?.DataType, propAttribute?.IgnoreDatasources ?? false);

            // Always opens the popup, which runs the Opened handler.
            DataSourceSelectionPopup.IsOpen = true;
        }

        /// <summary>
        ///     Uses all available types of a data element info (string, number, boolean, time)
        /// </summary>
        private void AddAllDataElementInfoTypes()
        {
            // Adds all four types. When called several times a type may appear more than once; the
            // list is only checked for membership, so duplicates have no effect.
            _allowedTypes.Add(DataElementInfoTypes.String);
            _allowedTypes.Add(DataElementInfoTypes.Number);
            _allowedTypes.Add(DataElementInfoTypes.Boolean);
            _allowedTypes.Add(DataElementInfoTypes.Time);
        }

        /// <summary>
        /// Updates the type filter, the data-source flag and the not-found message, then reloads
        /// the selectors. Blank type text leaves all of these as they were.
        /// </summary>
        internal void SetAllowedType(string dataType, bool ignoreDataSources)
        {
            if (dataType.IsNotNullOrWhiteSpace())
            {
                _ignoreDatasources = ignoreDataSources;
                _dataInfoType = dataType;

                _allowedTypes.Clear();

                if (string.IsNullOrEmpty(_dataInfoType))
                {
                    AddAllDataElementInfoTypes();
                }
                else if (_dataInfoType.StartsWith("TypeBasedFilter"))
                {
                    // The text after the first ';' names another property of the bound object;
                    // e.g. "TypeBasedFilter;Source" reads Source.
                    var sourcePropertyName = _dataInfoType.Split(';')[1];

                    var sourceProperty = _boundedObject.GetType().GetProperties()
                        .FirstOrDefault(prop => prop.Name.Equals(sourcePropertyName));

                    // That property's value is parsed as a binding to find the list element and
                    // the column it points to.
                    var sourceBindingValue = sourceProperty?.GetValue(_boundedObject)?.ToString();
                    var sourceBinding = DesignerBinding.Parse(sourceBindingValue, true);
                    var columnName = sourceBinding?.Path;
                    var dataSourceName = sourceBinding?.ElementName;

                    // The bounded property is bound to a column or variable (that implies a source property and a dataSource element name)
                    var boundedPropertySourceElement = GetElements().FirstOrDefault(p => p.Name.Equals(dataSourceName, StringComparison.OrdinalIgnoreCase) && p is ListElementInfo) as ListElementInfo;

                    // The data type of the bounded property could be the source for the filter property (the type returned from the condition expression)
                    var dataTypeFromBoundedProperty = columnName != null ? boundedPropertySourceElement?.Columns[columnName]?.DataType : default(DataElementInfoTypes?);

                    // If the referenced column's type is known, only that type is allowed;
                    // otherwise all four are allowed.
                    if (dataTypeFromBoundedProperty != null)
                    {
                        _allowedTypes.Add(dataTypeFromBoundedProperty.Value);
                    }
                    else
                    {
                        AddAllDataElementInfoTypes();
                    }
                }
                else
                {
                    // A comma list such as "String, Number" allows exactly those types. Any
                    // unknown token, e.g. "Columns", adds all four types.
                    var types = _dataInfoType.Split(',');

                    foreach (var type in types)
                    {
                        switch (type.Trim())
                        {
                            case "String":
                                _allowedTypes.Add(DataElementInfoTypes.String);
                                break;
                            case "Number":
                                _allowedTypes.Add(DataElementInfoTypes.Number);
                                break;
                            case "Boolean":
                                _allowedTypes.Add(DataElementInfoTypes.Boolean);
                                break;
                            case "Time":
                                _allowedTypes.Add(DataElementInfoTypes.Time);
                                break;
                            default:
                                AddAllDataElementInfoTypes();
                                break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(_dataInfoType))
                {
                    // The type-specific not-found message is set only for a single String, Number
                    // or Boolean filter.
                    if (_dataInfoType.Equals("String") || _dataInfoType.Equals("Number") || _dataInfoType.Equals("Boolean"))
                    {
                        NoSourceFoundMessageTextBlock.Text = ResourcesHelper.GetValue("DataSourceSelectorPopup_NoAvaliableDataSourcesOderDataOfType_0_Found_", _dataInfoType);
                    }
                }

                // Reload so the template column list picks up the new filter right away.
                LoadData();
            }
        }

        /// <summary>
        /// Ticked shows "index" in the row box and unticked shows "0". Also called directly with
        /// null arguments to sync the text after the checkbox is set from code.
        /// </summary>
        private void UseRowIndex_OnChecked(object sender, RoutedEventArgs e)
        {
            TxtSourceRow.Text = UseRowIndexCheckbox.IsChecked.GetValueOrDefault() ? "index" : "0";
        }

        private void UpdatePasteBindingButtonState()
        {
            // Paste is enabled only while the clipboard helper reports a stored data binding.
            PasteBindingButton.IsEnabled = ClipboardHelper.IsDataBindingAvailable();
        }

        private void UpdateCopyBindingButtonState()
        {
            // Copy needs at least a source name or a column name; the column counts only while its
            // selector is visible.
            var dataSourceName = (CmbDataSourceSelector.SelectedItem as DataSourceBinding)?.Name;
            var columnName = GetSelectedColumnName();
            CopyBindingButton.IsEnabled = dataSourceName.IsNotNullOrWhiteSpace() || columnName.IsNotNullOrWhiteSpace();
        }

        /// <summary>
        /// Returns null while the column selector is hidden, so stale selections from a previous
        /// list source are ignored.
        /// </summary>
        private string GetSelectedColumnName()
        {
            if (CmbDataSourceColumnSelector.Visibility != Visibility.Visible)
            {
                return null;
            }

            var selectedColumn = CmbDataSourceColumnSelector.SelectedItem as DataSourceColumnBinding;
            return selectedColumn?.Name;
        }

        /// <summary>
        /// Refreshes copy state and the pending value after a selection changes.
        /// </summary>
        private void OnBindingSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateCopyBindingButtonState();
            RecordPendingValue();
        }

        /// <summary>
        /// Skips recording while any of the named elements it relies on is still null.
        /// </summary>
        private void TxtSourceRow_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsPopupBuilt())
            {
                RecordPendingValue();
            }
        }

        /// <summary>
        /// True only when the popup, the copy button and both selectors exist.
        /// </summary>
        private bool IsPopupBuilt()
        {
            return DataSourceSelectionPopup != null
                && CopyBindingButton != null
                && CmbDataSourceSelector != null
                && CmbDataSourceColumnSelector != null;
        }

        /// <summary>
        /// Copies source, visible column and trimmed row text. Nothing is copied when both source
        /// and column are blank.
        /// </summary>
        private void OnCopyBindingButtonClick(object sender, RoutedEventArgs e)
        {
            var data = new DataBindingClipboardData
            {
                DataSourceName = (CmbDataSourceSelector.SelectedItem as DataSourceBinding)?.Name,
                ColumnName = GetSelectedColumnName(),
                Row = TxtSourceRow.Text?.Trim()
            };

            if (data.DataSourceName.IsNullOrWhiteSpace() && data.ColumnName.IsNullOrWhiteSpace())
            {
                return;
            }

            ClipboardHelper.SetDataBinding(data);

            UpdatePasteBindingButtonState();
            UpdateCopyBindingButtonState();
        }

        /// <summary>
        /// Applies a copied binding: selects the source, then the column, then the row, and commits
        /// at once without closing the popup.
        /// </summary>
        private void OnPasteBindingButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ClipboardHelper.TryGetDataBinding(out var binding))
            {
                return;
            }

            // If the copied source is not offered here, the whole paste stops before any column or
            // row is applied.
            if (CmbDataSourceSelector.Visibility == Visibility.Visible &&
                binding.DataSourceName.IsNotNullOrWhiteSpace())
            {
                var dataSourceBinding = CmbDataSourceSelector.AutoCompleteSource?
                    .Cast<DataSourceBinding>()
                    .FirstOrDefault(a => a.Name.Equals(binding.DataSourceName, StringComparison.InvariantCultureIgnoreCase));

                if (dataSourceBinding == null)
                {
                    return;
                }

                CmbDataSourceSelector.SelectedItem = dataSourceBinding;
            }

            // An unknown column is skipped silently, keeping whatever column is already selected.
            if (CmbDataSourceColumnSelector.Visibility == Visibility.Visible &&
                binding.ColumnName.IsNotNullOrWhiteSpace())
            {
                var columnBinding = CmbDataSourceColumnSelector.AutoCompleteSource?
                    .Cast<DataSourceColumnBinding>()
                    .FirstOrDefault(a => a.Name.Equals(binding.ColumnName, StringComparison.InvariantCultureIgnoreCase));

                if (columnBinding != null)
                {
                    CmbDataSourceColumnSelector.SelectedItem = columnBinding;
                }
            }

            PasteSourceRow(binding.Row);

            UpdateCopyBindingButtonState();
            RecordPendingValue();

            // updating value with {} or other value dedicated to the property
            UpdateBoundValue(false);
        }

        /// <summary>
        /// Only applies a row when the row panel is visible and the row is not blank. "index",
        /// compared without case, ticks the checkbox when that feature is on; a digits-only row
        /// such as "12" goes into the box, while "-1" or "1a" are ignored.
        /// </summary>
        private void PasteSourceRow(string row)
        {
            if (SourceRowPanel.Visibility != Visibility.Visible || row.IsNullOrWhiteSpace())
            {
                return;
            }

            var useRowIndex = row.Equals("index", StringComparison.OrdinalIgnoreCase);
            if (EnableUseRowIndex)
            {
                SetUseRowIndexCheckbox(useRowIndex);
            }

            if (!useRowIndex)
            {
                if (row.All(char.IsDigit))
                {
                    TxtSourceRow.Text = row;
                }
            }
        }

        /// <summary>
        /// Sets the checkbox and syncs the row text, then forces it ticked and disabled when the
        /// selected source has the forced name; for any other source the checkbox stays editable.
        /// </summary>
        private void SetUseRowIndexCheckbox(bool isChecked)
        {
            UseRowIndexCheckbox.IsChecked = isChecked;
            UseRowIndex_OnChecked(null, null);

            if ((CmbDataSourceSelector.SelectedItem as DataSourceBinding)?.Name == ForceUseRowIndexDataSourceName)
            {
                UseRowIndexCheckbox.IsChecked = true;
                UseRowIndex_OnChecked(null, null);
                UseRowIndexCheckbox.IsEnabled = false;
            }
            else
            {
                UseRowIndexCheckbox.IsEnabled = true;
            }
        }
    }
}
