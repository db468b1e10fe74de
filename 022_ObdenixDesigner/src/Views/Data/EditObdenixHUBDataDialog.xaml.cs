/*
 * Runs a modal dialog that creates or edits a hub-backed data list element: the user picks a hub
 * list (variable lists and flow lists) or writes an SQL script, chooses columns, a filter, a sort
 * column and a row limit, previews the data and confirms. All edits go into a working element,
 * `_innerElement`, which is a clone of the edited element or a fresh one made in OnLoaded;
 * FormToElement copies the form into it before every preview and on OK. On OK the working element
 * either becomes `Element` or has its fields copied into the original element. Loading lists or
 * columns from the hub compares the new columns with the stored ones to decide whether the current
 * filter can be kept or must be reset. OnClosed cancels the shared token source and releases the
 * preview helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Localization;

using Syncfusion.Windows.Tools.Controls;

#nullable enable

namespace Obdenix.Designer.Views.Data
{
    /// <summary>
    /// Interaction logic for EditObdenixHUBDataDialog.xaml
    /// </summary>
    public partial class EditObdenixHUBDataDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// One token source for the whole dialog lifetime; its token is passed to preview queries,
        /// and OnClosed cancels and disposes it, so a query still running when the window closes is
        /// cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Hub lists from the last successful LoadVariableLists run; it starts empty and is only
        /// replaced at the end of the fetch task, so a fetch that fails earlier leaves the previous
        /// array in place.
        /// </summary>
        private ObdenixHUBDataSource[] _exposedDataSources;
        private bool  _selectWithSql;
        
        /// <summary>
        /// Switches between SQL mode and simple list mode; the setter raises PropertyChanged on
        /// every assignment, even an unchanged value, so anything bound through the DataContext
        /// refreshes.
        /// </summary>
        public bool SelectWithSql
        {
            get => this._selectWithSql;
            set
            {
                this._selectWithSql = value;
                OnPropertyChanged("SelectWithSql");
            } 
        }

        private string _sqlScript; 

        /// <summary>
        /// True only when the element-taking constructor ran; it decides whether OnLoaded fills the
        /// form from Element, whether the name box is locked, and whether FormToElement checks for
        /// a duplicate name.
        /// </summary>
        private bool Editing { get; }
        /// <summary>
        /// Working copy that all form changes are written into; for a new element it stays null
        /// until OnLoaded creates it, so no handler may run before the window is loaded.
        /// </summary>
        private ObdenixHUBDsListElementInfo? _innerElement;
        private ObdenixHUBDsListElementInfoHelper? _elementInfoHelper;
        /// <summary>
        /// Result seen by the caller: the element passed in for editing, updated in place on OK, or
        /// the working copy assigned on OK when creating; in create mode it stays null if the
        /// dialog is cancelled.
        /// </summary>
        internal ObdenixHUBDsListElementInfo? Element { get; private set; }

        /// <summary>
        /// Set by the constructor to the most recently created dialog; the shown code never clears
        /// it.
        /// </summary>
        public static EditObdenixHUBDataDialog? Current { get; private set; }

        /// <summary>
        /// Shared with DataSourceComboBox as its autocomplete source; UpdateDataSourceComboBox
        /// refills this same instance so the control keeps its reference.
        /// </summary>
        private ObservableCollection<ObdenixHUBDataSource> AvailableDataSources { get; }
        private ObservableCollection<ObdenixHUBDataSourceColumn> AvailableDataSourceColumns { get; }
        /// <summary>
        /// Assigned as ListColumnsComboBox.SelectedItems and filled with the same instances found
        /// in AvailableDataSourceColumns, so selected items match the items source by reference;
        /// each change refreshes the sort dropdown.
        /// </summary>
        private ObservableCollection<ObdenixHUBDataSourceColumn> SelectedDataSourceColumns { get; }
        private ObdenixHUBDataSource? SelectedDataSource { get; set; }

        /// <summary>
        /// Stops a second column warning from opening while one is already showing.
        /// </summary>
        private bool _isColumnsMessageWindowOpen;

        /// <summary>
        /// Collections are created and DataContext is set before InitializeComponent so the XAML
        /// sees ready objects; a stored filter JSON from the passed element is restored, otherwise
        /// null is passed to the filter control.
        /// </summary>
        internal EditObdenixHUBDataDialog(object? elementItem = null)
        {
            SelectedDataSource = null;
            AvailableDataSources = new ObservableCollection<ObdenixHUBDataSource>();
            AvailableDataSourceColumns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
            SelectedDataSourceColumns = new ObservableCollection<ObdenixHUBDataSourceColumn>();

            DataContext = this;
            Current = this;

            this.InitializeComponent();

            // Data-type packages hide the reload indicator and its separator.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Hidden;
                ReloadIndicatorSeparator.Visibility = Visibility.Hidden;
            }

            ObdenixHUBDataFilterModel? InitialFilterModel = null;

            if (elementItem is ObdenixHUBDsListElementInfo element)
            {
                if (element.DataFilter != null)
                {
                    InitialFilterModel = ObdenixHUBDataFilterConverter.FromJsonRepresentation(element.DataFilter);
                }
            }
            filterControl.SetFilterModel(InitialFilterModel);

            // Starts with no hub lists; the data source combo stays disabled until
            // LoadVariableLists fills it.
            _exposedDataSources = Array.Empty<ObdenixHUBDataSource>();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Chains to the general constructor with the element, which restores its filter model,
        /// then clones the element so edits made in the dialog never touch the original unless OK
        /// copies them back.
        /// </summary>
        internal EditObdenixHUBDataDialog(ObdenixHUBDsListElementInfo element) : this(elementItem: element)
        {
            // The chained constructor accepts null because its pattern match simply fails, so the
            // null check can only run here, after it.
            if (element is null)
            {
                throw new ArgumentNullException(nameof(element), "_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_".GetValue());
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_EditData");

            Editing = true;
            _innerElement = (ObdenixHUBDsListElementInfo)element.Clone();                
            Element = element;
        }

        /// <summary>
        /// Wires the controls and fills the form; the SelectedItemChanged handler is attached last,
        /// so setting the combo's selection during loading does not clear the preview or reload
        /// columns. Any exception is shown in an error box and leaves the dialog open.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataSourceComboBox.AutoCompleteSource = AvailableDataSources;
                DataSourceComboBox.SelectedItem = SelectedDataSource;
                
                ListColumnsComboBox.ItemsSource = AvailableDataSourceColumns;
                SelectedDataSourceColumns.CollectionChanged += SelectedDataSourceColumns_CollectionChanged;

                // Disabled until the user fetches the hub lists; the clear button shows only while
                // the combo has focus.
                DataSourceComboBox.IsEnabled = false;
                DataSourceComboBox.GotFocus += DataSourceComboBox_GotFocus;
                DataSourceComboBox.LostFocus += DataSourceComboBox_LostFocus;

                if (_innerElement is null)
                {
                    _innerElement = new ObdenixHUBDsListElementInfo();
                }    
                var innerElement = _innerElement!;

                // The helper and the preview rely on a data source object being present, so a new
                // element gets an empty one.
                innerElement.DataSource ??= new ObdenixHUBDataSource();

                // The helper wraps the working element; its PropertyChanged drives the OK button,
                // and the preview grid reads from it.
                _elementInfoHelper = new ObdenixHUBDsListElementInfoHelper(_innerElement);

                PreviewDataGrid.InfoHelper = _elementInfoHelper;
                _elementInfoHelper.PropertyChanged += ElementInfoHelperOnPropertyChanged;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    _elementInfoHelper.InitDataTable();
                    NameTextBox.Text = Element?.Name;
                    NameTextBox.IsEnabled = false;
                    PreviewDataGrid.InfoHelper = _elementInfoHelper;
                    // MaxItems is stored as a string; for example "50" becomes 50, while null or
                    // "abc" becomes 0.
                    MaxRowsTextBox.MaxRows = int.TryParse(_innerElement.MaxItems, out var maxRows) ? maxRows : 0;
                    IsAscendingOrderCheckbox.IsChecked = _innerElement.IsAscendingOrder;
                    // The saved data source is inserted as the only entry so the combo can show it
                    // before any hub lists are fetched.
                    AvailableDataSources.Insert(0, _innerElement.DataSource);

                    // Column objects are rebuilt from the saved LoadedColumns rather than reused,
                    // so the combo works on its own instances.
                    AvailableDataSourceColumns.Clear();
                    SelectedDataSourceColumns.Clear();
                    if (Element.LoadedColumns?.Count > 0)
                    {
                        foreach (var loadedColumn in Element.LoadedColumns)
                        {
                            AvailableDataSourceColumns.Add(new ObdenixHUBDataSourceColumn { Name = loadedColumn.Name, Type = loadedColumn.Type });
                        }
                    }

                    if (Element.SelectedColumns?.Count > 0)
                    {
                        // Each saved column is matched by exact name against the loaded columns; a
                        // saved name missing from LoadedColumns is skipped.
                        foreach (var col in Element.SelectedColumns)
                        {
                            // The instance from AvailableDataSourceColumns is added, not the saved
                            // one, so SelectedItems holds objects that are in the items source.
                            var match = AvailableDataSourceColumns.FirstOrDefault(
                                            p => p.Name.Equals(col.Name, StringComparison.InvariantCulture));
                            if (match != null)
                            {
                                SelectedDataSourceColumns.Add(match);
                            }
                        }
                        // The filter offers only the selected columns, as a separate copy of the
                        // collection.
                        filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>(SelectedDataSourceColumns);
                    }
                    else
                    {
                        filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
                    }

                    SelectWithSql = Element.SelectWithSql;
                    SqlTextBox.SetText(Element.SqlScript);

                    // In SQL mode no list is preselected, so SelectedDataSource ends up null after
                    // the next line.
                    if (SelectWithSql == false)
                    {
                        // Matches by name, ignoring case, against the single entry inserted above.
                        var dataSource = AvailableDataSources.FirstOrDefault(p => p.Name.Equals(Element.DataSource.Name, StringComparison.OrdinalIgnoreCase));
                        DataSourceComboBox.SelectedItem = dataSource;
                    }

                    SelectedDataSource = DataSourceComboBox.SelectedItem as ObdenixHUBDataSource;
                }
                else
                {
                    // New element: focus goes to the name box and ascending sort is the default.
                    NameTextBox.Focus();
                    IsAscendingOrderCheckbox.IsChecked = true;
                }

                PreviewDataGrid.InfoHelper = _elementInfoHelper;
                ListColumnsComboBox.SelectedItems = SelectedDataSourceColumns;

                // Run once here because the CollectionChanged handler only reacts to later
                // changes.
                SetSortDropDownDataSource();

                DataSourceComboBox.SelectedItemChanged += OnDataSourceComboBoxSelectionChanged;
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception.ToString());
            }
        }

        private void DataSourceComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            DataSourceComboBox.ShowClearButton = false;
        }

        private void DataSourceComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            DataSourceComboBox.ShowClearButton = true;
        }

        private void SelectedDataSourceColumns_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            SetSortDropDownDataSource();
        }

        /// <summary>
        /// The helper may raise this event off the UI thread, so the update is posted to the
        /// dispatcher; OK is enabled only after a preview has returned data.
        /// </summary>
        private void ElementInfoHelperOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(
                    () =>
                    {
                        OkButton.IsEnabled = _elementInfoHelper?.LastPreviewData != null && _elementInfoHelper.LastPreviewData.HasData();
                    });
        }

        /// <summary>
        /// Clears the working element's data source (FormToElement sets it again from the combo)
        /// and the preview, then enables or disables the preview and column controls. A cleared
        /// selection empties the selected columns and stops; otherwise the sort choice is reset and
        /// the columns of the new list are fetched.
        /// </summary>
        private async void OnDataSourceComboBoxSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            await this.TryRunAsync(
                    async () =>
                    {
                        _innerElement!.DataSource = null;


                        SelectedDataSource = DataSourceComboBox.SelectedItem as ObdenixHUBDataSource;
                        PreviewBlock.IsEnabled = DataSourceComboBox.SelectedItem != null;
                        ListColumnsComboBox.IsEnabled = DataSourceComboBox.SelectedItem != null;
                        _elementInfoHelper?.ClearPreviewData();

                        if (DataSourceComboBox.SelectedItem is null)
                        {
                            SelectedDataSourceColumns.Clear();
                            return;
                        }

                        SortByColumnComboBox.SelectedItem = null;

                        await LoadVariableListColumnsAsync();

                    });
        }

        /// <summary>
        /// FormToElement validates the form and throws a MessageException on bad input, which the
        /// catch shows, leaving the dialog open. An empty Columns list on the working element also
        /// keeps the dialog open with an error.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FormToElement();

                if (_innerElement.Columns.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, "_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_".GetValue());
                    return;
                }

                var filterModelJson = ObdenixHUBDataFilterConverter.ToJsonRepresentation(filterControl.GetFilterModel());

                // Create mode: the working copy itself becomes the result.
                if (Element == null)
                {
                    Element = _innerElement;
                    Element.DataFilter = filterModelJson;

                    this.DialogResult = true;
                }
                else
                {
                    // Edit mode copies field by field into the original element, so references to
                    // it held elsewhere see the changes. In SQL mode only the script is taken over
                    // and the filter, column, sort and row settings stay as they were; in simple
                    // mode the stored script is left unchanged. Columns and Items are replaced as
                    // whole lists.
                    Element.Name = _innerElement.Name;

                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);

                    Element.DataSource = _innerElement.DataSource;
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.SelectWithSql = _innerElement.SelectWithSql;
    
                    if (_innerElement.SelectWithSql)
                    {
                        Element.SqlScript = _innerElement.SqlScript;
                    }
                    else
                    {
                        Element.DataFilter = filterModelJson;
                        Element.SelectedColumns = _innerElement.SelectedColumns;
                        Element.LoadedColumns = _innerElement.LoadedColumns;
                        Element.SortColumnName = _innerElement.SortColumnName;
                        Element.IsAscendingOrder = _innerElement.IsAscendingOrder;
                        Element.MaxItems = _innerElement.MaxItems;
                    }

                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);
                    Element.Value = _innerElement.Value;

                    this.DialogResult = true;
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            // Without a hub URL nothing can be queried, so the user is warned and no work starts.
            if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowWarning(this, "EditObdenixHUBDataDialog_FirstConnectToHub".GetValue());
                return;
            }

            await this.TryRunAsync(
                    async() =>
                    {
                        // The form is written into the working element first because the helper
                        // queries the working element it wraps.
                        FormToElement();
                        ObdenixHUBDataFilterConverter.SetConditionBlockModels(filterControl.GetFilterModel());

                        // Runs the preview through TaskRunner with the dialog's token; on failure
                        // the inner exception's message is shown, which may be null if there is no
                        // inner exception.
                        var result = await TaskRunner.RunAsync(this,
                                "_General_QueryingData".GetValue(),
                                async () =>
                                {
                                    await _elementInfoHelper!.GetPreviewDataAsync(_cts.Token).ConfigureAwait(true);
                                }).ConfigureAwait(true);

                        if (result.IsFaulted)
                        {
                            MessageBoxHelper.ShowError(
                                this,
                                result.Error?.InnerException?.Message);
                        }
                    });
        }

        /// <summary>
        /// Clears and refills the existing collection instead of replacing it, so the combo's
        /// autocomplete source stays the same object.
        /// </summary>
        private void UpdateDataSourceComboBox(IEnumerable<ObdenixHUBDataSource> items)
        {
            AvailableDataSources.Clear();

            foreach (var item in items)
            {
                AvailableDataSources.Add(item);
            }
        }

        /// <summary>
        /// Cancels any running preview, then detaches from and disposes the helper; errors here are
        /// only logged because the window is already closed.
        /// </summary>
        private void OnClosed(object? sender, EventArgs args)
        {
            try
            {
                _cts.Cancel();
                _cts.Dispose();

                _elementInfoHelper.PropertyChanged -= ElementInfoHelperOnPropertyChanged;
                _elementInfoHelper.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Errors from the hub fetch are handled by TryRunAsync.
        /// </summary>
        private async void OnLoadVariableListsButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(LoadVariableLists);
        }

        #region events

        private void OnSelectWithSqlClick(object sender, RoutedEventArgs e)
        {
            SelectWithSql = true;
        }

        private void OnUseSimpleButtonClick(object sender, RoutedEventArgs e)
        {
            SelectWithSql = false;
        }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fetches variable lists and flow lists from the hub. If a list was selected before, it
        /// also fetches that list's columns (matched by name, ignoring case) in the same background
        /// task, because the columns decide whether the filter survives. The rest runs back on the
        /// UI thread after the awaited task.
        /// </summary>
        private async Task LoadVariableLists()
        {
            var url = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl;
            var userGroupKey = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.UserGroupKey;

            // Checked before the background task starts, so the lambda can use the URL without a
            // null check.
            if (url.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowWarning(this, "EditObdenixHUBDataDialog_FirstConnectToHub".GetValue());
                return;
            }

            List<ObdenixHUBDataSourceColumn>? columns = null;

            var result = await TaskRunner.RunAsync(this,
                    "_General_TryingToGetVariableLists_".GetValue(),
                    async (cancellationToken) =>
                    { 
                        // read variablelists and flows from hub to modify dataSources
                        List<ObdenixHUBDataSource> dataSources = await ObdenixHUBHelper.GetVariableListsAsync(url!, userGroupKey, cancellationToken).ConfigureAwait(false);
                        var flows = await ObdenixHUBHelper.GetFlowVariableListsAsync(url!, userGroupKey, cancellationToken).ConfigureAwait(false);
                        dataSources.AddRange(flows);

                        if (SelectedDataSource != null)
                        {
                            var selectedDataSource = dataSources.FirstOrDefault(a => string.Equals(a.Name, SelectedDataSource.Name, StringComparison.OrdinalIgnoreCase));
                            if (selectedDataSource != null)
                            {
                                columns = await ObdenixHUBHelper.GetVariableListColumnsAsync(url!, selectedDataSource, userGroupKey, cancellationToken).ConfigureAwait(false);
                            }
                        }

                        _exposedDataSources = dataSources.ToArray();
                    }).ConfigureAwait(true);

            // No lists or a failed fetch disables the combo and empties it, so stale lists cannot
            // be picked.
            if (_exposedDataSources.Length == 0 || result.IsFaulted)
            {
                // Clear list
                DataSourceComboBox.IsEnabled = false;
                AvailableDataSources.Clear();
            }
            else
            {
                DataSourceComboBox.IsEnabled = true;
                UpdateDataSourceComboBox(_exposedDataSources);

                // After the update of the element selection, we should check if the SelectedDataSource matches 
                // with the name of the element of the newly retrieved list
                // If so, we select it by default in the dropdown, otherwise we keep the current state
                DataSourceComboBox.SelectedItem = AvailableDataSources.FirstOrDefault(p => p.Name.Equals(SelectedDataSource?.Name, StringComparison.OrdinalIgnoreCase));
                
                if (DataSourceComboBox.SelectedItem != null)
                {
                    // DataSource was found in the list of returning Hub-DataSources (VariableLists)  
                    // so we check if the columns has changed  
                    
                    if (!AreColumnsEqual(columns, _innerElement!.LoadedColumns))
                    {
                        // Columns are different, so we lost filter settings and/or (initial) saved column settings!

                        var conditionsModel = filterControl.GetFilterModel();
                        var usedColumnsInFilter = filterControl.ViewModel.GetUsedColumns();

                        var reestablishFilter = false;

                        if (usedColumnsInFilter.Count > 0 &&
                            columns != null &&
                            _innerElement.LoadedColumns != null)
                        {

                            // Only the columns the filter uses are compared, each side sorted by
                            // name. For example, with a filter on A, old [A, B] and new [A, B, C]
                            // both give [A], so the filter is restored.
                            var filterColumns = _innerElement.LoadedColumns
                                    .Where(p => usedColumnsInFilter.Contains(p.Name))
                                    .OrderBy(p => p.Name)
                                    .ToList();

                            var newloadedFilterColumns = columns
                                    .Where(p => usedColumnsInFilter.Contains(p.Name))
                                    .OrderBy(p => p.Name)
                                    .ToList();

                            if (AreColumnsEqual(filterColumns, newloadedFilterColumns))
                            {
                                reestablishFilter = true;
                            }
                        }

                        // Now set the new loaded columns
                        _innerElement.LoadedColumns = columns == null ? null : new List<ObdenixHUBDataSourceColumn>(columns);

                        // We need to clear old datapreview, as it was corresponding to the old datesource columns 
                        _elementInfoHelper?.ClearPreviewData();
                        
                        // Filter, filter columns and sort choice are reset before the columns are
                        // rebuilt, because they refer to the old column objects.
                        filterControl.SetFilterModel(new ObdenixHUBDataFilterModel());
                        filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
                        SortByColumnComboBox.SelectedItem = null;

                        // Every fetched column is selected, which replaces the previous column
                        // selection.
                        SetNewLoadedColumns();

                        if (reestablishFilter)
                        {
                            // Reestablish the ConditionModel, as there were no changes to the used columns inside the filter
                            filterControl.SetFilterModel(conditionsModel);
                            filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>(SelectedDataSourceColumns);
                        }
                        else if (usedColumnsInFilter.Count > 0)
                        {
                            // Inform the user about lost filter settings
                            MessageBoxHelper.ShowWarning(this, "EditObdenixHUBDataDialog_FilterClearedDueToListChanges".GetValue());
                        }
                    }
                    else
                    {
                        // Columns are unchanged, so the existing selection is kept and the column
                        // combo is enabled.
                        ListColumnsComboBox.IsEnabled = true;
                        ListColumnsComboBox.SelectedItems = SelectedDataSourceColumns;
                    }
                }
            }

            // The error is shown after the list handling, so the combo has already been cleared
            // when the message appears.
            if (result.IsFaulted)
            {
                MessageBoxHelper.ShowError(
                        this,
                        "_General_ObdenixHubIsNotReachable".GetValue(),
                        error: result.Error);
            }
        }

        /// <summary>
        /// Saves the current filter model and the columns it uses, then clears the filter before
        /// fetching the selected list's columns. After the fetch it decides whether the saved
        /// filter can be restored: when all columns are equal, or when the filter-used columns are
        /// equal by name-sorted comparison. Otherwise the user is told the filter was cleared.
        /// </summary>
        private async Task LoadVariableListColumnsAsync()
        {
            var conditionsModel = filterControl.GetFilterModel();
            var usedColumnsInFilter = filterControl.ViewModel.GetUsedColumns();

            filterControl.SetFilterModel(new ObdenixHUBDataFilterModel());

            var url = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl;
            var userGroupKey = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.UserGroupKey;

            List<ObdenixHUBDataSourceColumn>? columns = null;

            var result = await TaskRunner.RunAsync(
                    this,
                    "_General_TryingToGetVariableLists_".GetValue(),
                    async (cancellationToken) =>
                    {
                        var ret = await ObdenixHUBHelper.GetVariableListColumnsAsync(url, SelectedDataSource, userGroupKey, cancellationToken).ConfigureAwait(false);
                        columns = ret;
                    });

            // Store the old loaded columns of the List
            var oldLoadedColumns = _innerElement.LoadedColumns;
            
            filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>();

            // Now set the new loaded columns
            _innerElement.LoadedColumns = columns == null ? null : new List<ObdenixHUBDataSourceColumn>(columns);

            // A null LoadedColumns makes the Count test false, so the faulted check is needed to
            // disable the combo in that case.
            if (_innerElement.LoadedColumns?.Count == 0 ||
                result.IsFaulted)
            {
                ListColumnsComboBox.IsEnabled = false;
            }
            else
            {
                ListColumnsComboBox.IsEnabled = true;
            }

            if (result.IsFaulted)
            {
                MessageBoxHelper.ShowError(
                        this,
                        "_General_ObdenixHubIsNotReachable".GetValue(),
                        error: result.Error);
            }
            else
            {
                // Now check if the old columns where retrieved and if there were any changes
                var columnsEqual = AreColumnsEqual(columns, oldLoadedColumns);
                var reestablishFilter = false;

                if (!columnsEqual)
                {
                    if (usedColumnsInFilter.Count > 0 &&
                        columns != null &&
                        oldLoadedColumns != null)
                    {
                        List<ObdenixHUBDataSourceColumn> filterColumns = oldLoadedColumns
                                .Where(p => usedColumnsInFilter.Contains(p.Name))
                                .OrderBy(p => p.Name).ToList();

                        List<ObdenixHUBDataSourceColumn> newloadedFilterColumns = columns
                                .Where(p => usedColumnsInFilter.Contains(p.Name))
                                .OrderBy(p => p.Name).ToList();

                        if (AreColumnsEqual(filterColumns, newloadedFilterColumns))
                        {
                            reestablishFilter = true;
                        }
                    }
                }
                else
                    reestablishFilter = true;
                
                // Selects all fetched columns, which also triggers a sort dropdown refresh through
                // CollectionChanged.
                SetNewLoadedColumns();

                if (reestablishFilter)
                {
                    // Restablish the ConditionsModel
                    filterControl.SetFilterModel(conditionsModel);
                    filterControl.ViewModel.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>(SelectedDataSourceColumns);
                }
                // Inform user, that the used columns in Filter has changed
                else if (usedColumnsInFilter.Count > 0)
                {
                    MessageBoxHelper.Show(this, "EditObdenixHUBDataDialog_FilterClearedDueToSelectedListChange".GetValue());
                }
            }
        }
        
        /// <summary>
        /// Returns true for the same reference or both null, false when only one is null, and
        /// otherwise compares item by item in order with the column comparer; for example, [A, B]
        /// and [B, A] are not equal.
        /// </summary>
        private static bool AreColumnsEqual(IEnumerable<ObdenixHUBDataSourceColumn>? first, IEnumerable<ObdenixHUBDataSourceColumn>? second)
        {
            if (first == second)
                return true;

            if (first == null || second == null)
                return false;

            return first.SequenceEqual(second, new ObdenixHubDataSourceColumnEqualityComparer());
        }

        private void SetSortDropDownDataSource()
        {
            // The sort list offers the selected columns, or all columns when none are selected.
            // The saved sort column is reselected by case-sensitive name; with no match the
            // selection becomes null.
            SortByColumnComboBox.ItemsSource = SelectedDataSourceColumns.Count > 0 ? SelectedDataSourceColumns : AvailableDataSourceColumns;

            if (SelectedDataSourceColumns.Count > 0)
            {
                SortByColumnComboBox.SelectedItem =
                        SelectedDataSourceColumns.FirstOrDefault(
                                p => p.Name.Equals(_innerElement.SortColumnName, StringComparison.InvariantCulture));
            }
            else
            {
                SortByColumnComboBox.SelectedItem =
                        AvailableDataSourceColumns.FirstOrDefault(
                                p => p.Name.Equals(_innerElement.SortColumnName, StringComparison.InvariantCulture));
            }
        }

        /// <summary>
        /// Deferred with BeginInvoke so it runs after the combo has finished updating its
        /// selection. Any column still used by the filter that was deselected is selected again,
        /// and its name is collected; for example, A and B give "A; B". Item containers that have
        /// not been generated are skipped. Finally the filter's column list is synced with the
        /// selection.
        /// </summary>
        private void ListColumnsComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    try
                    {
                        var usedColumns = filterControl.ViewModel.GetUsedColumns();

                        // now check if the modified list column selection affects the dynamic filter
                        // and if so, re-enable / select the column
                        var sb = new StringBuilder();

                        for (var i = 0; i < ListColumnsComboBox.Items.Count; i++)
                        {
                            if (ListColumnsComboBox.ItemContainerGenerator.ContainerFromIndex(i) is not ComboBoxItemAdv con)
                                continue;
                            
                            var item = con.DataContext as ObdenixHUBDataSourceColumn;
                            
                            if (usedColumns.Any(a => a.Equals(item.Name, StringComparison.OrdinalIgnoreCase)) &&
                                  !con.IsSelected)
                            {
                                sb.Append((sb.Length > 0 ? "; " :  "") + item.Name);
                                con.IsSelected = true;
                            }
                        }

                        // Selecting items again raises this handler once more, and the modal box
                        // keeps processing dispatcher work, so the flag stops a second warning
                        // while the first is open.
                        if (!_isColumnsMessageWindowOpen)
                        {
                            _isColumnsMessageWindowOpen = true;

                            if (sb.Length > 0)
                            {
                                MessageBoxHelper.ShowWarning(this, "EditObdenixHUBDataDialog_YouCan_tDeselectThese_0_Columns_AsTheyAreUsedInTheFiltersSec".GetValue(sb.ToString()));
                            }

                            _isColumnsMessageWindowOpen = false;
                        }

                        filterControl.ViewModel.UpdateColumns(SelectedDataSourceColumns);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.ShowError(MainWindow.Current, ex);
                    }
                }), null);
        }

        /// <summary>
        /// Copies the form into the working element and throws a MessageException on invalid input;
        /// callers catch it and show it. The name is trimmed and cleaned and must be at least two
        /// characters after cleaning, so "a" fails; a duplicate name is rejected only when
        /// creating.
        /// </summary>
        private void FormToElement()
        {
            if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text.Trim(), out var validatedName) == false)
            {
                throw new MessageException("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace".GetValue());
            }

            _innerElement.Name = validatedName;

            if (validatedName.Length < 2)
            {
                throw new MessageException("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas".GetValue());
            }

            DataInfo data = ObdenixProject.Package.Data;
            // The elements indexer yields null for an unknown name, so a non-null value means the
            // name is already used.
            if (Editing == false && data.Elements[validatedName] != null)
            {
                throw new MessageException("_General_TheDefinedObjectNameIsAlreadyDefined_".GetValue());
            }

            // Simple mode needs a selected list; SQL mode needs a non-blank script and uses a
            // fixed placeholder data source name instead of a hub list.
            if (SelectWithSql == false)
            {
                if (SelectedDataSource == null && DataSourceComboBox.SelectedItem == null)
                {
                    throw new MessageException("EditObdenixHUBDataDialog_PleaseSelectAList_".GetValue());
                }

                _innerElement.DataSource = DataSourceComboBox.SelectedItem as ObdenixHUBDataSource;             
            }
            else
            {
                if (SqlTextBox.GetText().IsNullOrWhiteSpace())
                {
                    throw new MessageException("The sql script is not defined");
                }
                _innerElement.DataSource = new ObdenixHUBDataSource { Name = "SqlScriptTable" };
            }

            // Written as an invariant-culture string, so 0 becomes "0" whatever the user's locale.
            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _innerElement.IsAscendingOrder = IsAscendingOrderCheckbox.IsChecked.GetValueOrDefault();
            // A new list is created so later changes to SelectedDataSourceColumns do not change
            // the stored selection.
            _innerElement.SelectedColumns = new List<ObdenixHUBDataSourceColumn>();
            _innerElement.SelectedColumns.AddRange(SelectedDataSourceColumns);
            _innerElement.SortColumnName = (SortByColumnComboBox.SelectedItem as ObdenixHUBDataSourceColumn)?.Name;
            // The script is only kept in SQL mode; simple mode stores null.
            _innerElement.SqlScript =  SelectWithSql == true ? SqlTextBox.GetText() : null;
            _innerElement.SelectWithSql = SelectWithSql;
            _innerElement.DataFilter = ObdenixHUBDataFilterConverter.ToJsonRepresentation(filterControl.GetFilterModel());
        }

        /// <summary>
        /// Rebuilds both column collections from LoadedColumns, putting the same new instance into
        /// each, so every column starts selected and matches the items source by reference. With no
        /// loaded columns both collections stay empty and the combo's enabled state is left as it
        /// was.
        /// </summary>
        private void SetNewLoadedColumns()
        {
            AvailableDataSourceColumns.Clear();
            SelectedDataSourceColumns.Clear();

            if (_innerElement.LoadedColumns?.Count > 0)
            {
                foreach (var loadedColumn in _innerElement.LoadedColumns)
                {
                    var poc = new ObdenixHUBDataSourceColumn { Name = loadedColumn.Name, Type = loadedColumn.Type };

                    AvailableDataSourceColumns.Add(poc);
                    SelectedDataSourceColumns.Add(poc);
                }

                ListColumnsComboBox.IsEnabled = true;
            }
        }
    }
}
