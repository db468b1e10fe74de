/*
 * Runs a dialog that creates a new data element or edits an existing one by choosing a device, a
 * data source type (Variable or List), data sources exposed by that device and a row limit, and
 * then loading a preview. All edits go to a working copy, _innerElement, which is a clone when
 * editing. On OK that copy is validated and either becomes Element or has its fields copied onto
 * the original. Choosing a device or changing the simulated host fetches the exposed sources
 * asynchronously. Each fetch first swaps in a fresh cancellation source so that an earlier request
 * is cancelled. The OK button follows the preview helper's PropertyChanged events and is enabled
 * only while the last preview holds data.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.PreviewDataHelper.PbDataSource;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using Versioning = Obdenix.Designer.Core.Versioning;

#endregion

namespace Obdenix.Designer.Views.Data
{
    /// <summary>
    ///     Interaction logic for EditObdenixDataDialog.xaml
    /// </summary>
    public partial class EditObdenixDataDialog : ObdenixWindow
    {
        /// <summary>
        /// Working copy that the form writes into. When editing it is a clone, so the original
        /// stays unchanged until OK copies the fields back; for a new element OnLoaded creates it.
        /// </summary>
        private ObdenixDsListElementInfo _innerElement;
        /// <summary>
        /// Wraps _innerElement to fetch preview data for PreviewDataGrid; its PropertyChanged
        /// drives OkButton, and it is unsubscribed and disposed in OnClosed.
        /// </summary>
        private ObdenixDsListElementInfoHelper _elementInfoHelper;
        /// <summary>
        /// Supplies tokens to device queries and preview loads; CancelRunningTasks replaces it
        /// before each new device query, and OnClosed cancels and disposes the current one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Sources returned by the last successful device query; SelectDataSources looks saved
        /// Variable sources up in this array by name.
        /// </summary>
        private ObdenixApiDataSource[] _exposedDataSources;

        /// <summary>
        /// Created on the first host text change and then reused, with only IPAddress updated on
        /// later changes.
        /// </summary>
        private ObdenixDevice simulatedDevice;

        /// <summary>
        /// Used for a new element; Editing stays false and Element stays null until OK. The
        /// collections are created before InitializeComponent so they already exist when the XAML
        /// is loaded, and the reload indicator is hidden for Data packages.
        /// </summary>
        internal EditObdenixDataDialog()
        {
            SelectedDataSources = new ObservableCollection<ObdenixApiDataSource>();
            AvailableDataSources = new ObservableCollection<ObdenixApiDataSource>();
            DataContext = this;
            InitializeComponent();

            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }

            // Starts empty rather than null, so filtering and lookups work before any device has
            // answered.
            _exposedDataSources = [];
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Used for editing: a null element is rejected, the title is switched to the edit text,
        /// and Element keeps the caller's instance while all changes go to the clone.
        /// </summary>
        internal EditObdenixDataDialog(ObdenixDsListElementInfo element)
            : this()
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_EditData");

            Editing = true;
            _innerElement = (ObdenixDsListElementInfo)element.Clone();
            Element = element;
        }

        /// <summary>
        /// Null for a new element until OK assigns the working copy; when editing it is the
        /// caller's instance, which OK updates in place.
        /// </summary>
        internal ObdenixDsListElementInfo Element { get; private set; }

        /// <summary>
        /// Set only by the editing constructor, so it is false for the zero-argument path.
        /// </summary>
        private bool Editing { get; }

        /// <summary>
        /// Copied into a List so that an edited element's device can be inserted at the front when
        /// it is not among the user's devices.
        /// </summary>
        private List<ObdenixDevice> Devices { get; set; }

        /// <summary>
        /// Items source of DataSourceComboBox, holding only the exposed sources whose type matches
        /// _innerElement.DataSourceType.
        /// </summary>
        private ObservableCollection<ObdenixApiDataSource> AvailableDataSources { get; }

        /// <summary>
        /// Multi-selection used for the Variable type; SelectDataSources fills it with instances
        /// taken from _exposedDataSources.
        /// </summary>
        private ObservableCollection<ObdenixApiDataSource> SelectedDataSources { get; }

        /// <summary>
        /// Single selection used for the List type.
        /// </summary>
        private ObdenixApiDataSource SelectedDataSource { get; set; }

        /// <summary>
        /// Order matters here: the type index is set before its handler is attached, so the initial
        /// value does not run it. The device handler is attached before a device is selected, so
        /// that selection starts the first fetch of data sources.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The comparison with true keeps the simulate panel hidden unless the flag is
                // exactly true.
                if (Versioning.CurrentVersion.IsCurrentDebug is true)
                {
                    SimulateBoxStackPanel.Visibility = Visibility.Visible;
                }

                DataSourceComboBox.ItemsSource = AvailableDataSources;

                // A new element starts from an empty instance with an empty DataSources list, so
                // later handlers can clear and add without null checks.
                _innerElement ??= new ObdenixDsListElementInfo();
                _innerElement.DataSources ??= [];

                _elementInfoHelper = new ObdenixDsListElementInfoHelper(_innerElement);
                PreviewDataGrid.InfoHelper = _elementInfoHelper;
                _elementInfoHelper.PropertyChanged += ElementInfoHelperOnPropertyChanged;

                Devices = [.. ObdenixDeviceCollection.CreateFromUserData()];
                ObdenixsComboBox.ItemsSource = Devices;
                ObdenixsComboBox.SelectionChanged += OnObdenixComboboxSelectionChanged;

                // Index 0 stands for Variable and index 1 for List, so any type other than
                // Variable selects 1.
                DataSourceTypeComboBox.SelectedIndex = _innerElement.DataSourceType == ObdenixDataSourceType.Variable ? 0 : 1;
                DataSourceTypeComboBox.SelectionChanged += OnDataSourceTypeComboBoxSelectionChanged;

                DataSourceComboBox.SelectionChanged += OnDataSourceComboBoxSelectionChanged;

                ReloadIndicator.SetElement(_innerElement);

                // When editing, the preview table is prepared from the clone and the name is
                // locked, which is why FormToElement checks for duplicate names only on new
                // elements.
                if (Editing)
                {
                    _elementInfoHelper.InitDataTable();
                    NameTextBox.Text = Element.Name;
                    NameTextBox.IsEnabled = false;

                    PreviewDataGrid.InfoHelper = _elementInfoHelper;

                    ShowUsedUIElements(_innerElement.DataSourceType);
                    // MaxItems is stored as text: for example "50" gives 50, while text that does
                    // not parse gives 0.
                    var parsed = int.TryParse(_innerElement.MaxItems, out var intParsed);
                    MaxRowsTextBox.MaxRows = parsed ? intParsed : 0;

                    // First throws when no user device equals the saved one; the catch then
                    // inserts the saved device at index 0 and selects it. Either way a selection
                    // change runs the device handler.
                    try
                    {
                        ObdenixsComboBox.SelectedItem = Devices.First(d => d.Equals(_innerElement.Device));
                    }
                    catch
                    {
                        Devices.Insert(0, _innerElement.Device);
                        ObdenixsComboBox.ItemsSource = Devices;
                        ObdenixsComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    // A new element selects the first device, which starts the data source fetch
                    // for it.
                    ObdenixsComboBox.SelectedIndex = 0;
                    NameTextBox.Focus();
                }

                PreviewDataGrid.InfoHelper = _elementInfoHelper;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex.ToString());
            }
        }

        private void ElementInfoHelperOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Dispatcher.InvokeAsync moves the button update onto the UI thread whichever thread
            // raised the event.
            _ = Dispatcher.InvokeAsync(() => { OkButton.IsEnabled = _elementInfoHelper.LastPreviewData != null && _elementInfoHelper.LastPreviewData.HasData(); });
        }

        /// <summary>
        /// Maps the combo index to a type, shows the matching controls and refilters the exposed
        /// sources. A new element or a changed type selects the first entry, while returning to the
        /// edited element's saved type restores its saved sources.
        /// </summary>
        private void OnDataSourceTypeComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (DataSourceTypeComboBox.SelectedItem == null)
                {
                    return;
                }

                switch (DataSourceTypeComboBox.SelectedIndex)
                {
                    case 0:
                        _innerElement.DataSourceType = ObdenixDataSourceType.Variable;
                        break;
                    case 1:
                        _innerElement.DataSourceType = ObdenixDataSourceType.List;
                        break;
                    default:
                        // Any index other than 0 or 1 throws, and the catch below shows the error.
                        throw new ArgumentException(ResourcesHelper.GetValue("_General_UnknownDataSourceType_"));
                }

                ShowUsedUIElements(_innerElement.DataSourceType);

                UpdateDataSourceComboBox(_exposedDataSources);

                if (Editing is false || Element.DataSourceType != _innerElement.DataSourceType)
                {
                    DataSourceComboBox.SelectedIndex = 0;
                }
                else
                {
                    SelectDataSources(Element.DataSources, DataSourceTypeComboBox.SelectedIndex == 0 ? ObdenixDataSourceType.Variable : ObdenixDataSourceType.List);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void ShowUsedUIElements(ObdenixDataSourceType type)
        {
            // Variable allows several sources and hides the row limit; Hidden, unlike Collapsed,
            // keeps its layout space. List allows one source and shows the limit.
            switch (type)
            {
                case ObdenixDataSourceType.Variable:
                    MaxRowsPanel.Visibility = Visibility.Hidden;
                    DataSourceComboBox.AllowMultiSelect = true;
                    break;
                case ObdenixDataSourceType.List:
                    MaxRowsPanel.Visibility = Visibility.Visible;
                    DataSourceComboBox.AllowMultiSelect = false;
                    break;
                default:
                    throw new ArgumentException(ResourcesHelper.GetValue("_General_UnknownDataSourceType_"));
            }
        }

        /// <summary>
        /// Each selection change clears DataSources, because FormToElement rebuilds them from
        /// SelectedDataSources or SelectedDataSource.
        /// </summary>
        private void OnDataSourceComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // With neither a multi nor a single selection the preview is disabled and
                // DataSources is left unchanged.
                if (DataSourceComboBox.SelectedItems == null && DataSourceComboBox.SelectedItem == null)
                {
                    PreviewBlock.IsEnabled = false;
                    return;
                }

                _innerElement.DataSources.Clear();

                if (_innerElement.DataSourceType is ObdenixDataSourceType.Variable)
                {
                    SelectedDataSource = null;
                    // Variable mode keeps the combo's multi-selection bound to SelectedDataSources
                    // and drops any single selection.
                    DataSourceComboBox.SelectedItems = SelectedDataSources;
                }
                else if (_innerElement.DataSourceType is ObdenixDataSourceType.List)
                {
                    DataSourceComboBox.SelectedItems = null;
                    SelectedDataSource = DataSourceComboBox.SelectedItem as ObdenixApiDataSource;
                }

                PreviewBlock.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// FormToElement validates and fills the working copy, and its MessageException is shown by
        /// the catch. The columns come from a loaded preview, so OK without one is refused.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FormToElement();
                if (_innerElement.Columns.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                // For a new element the working copy itself becomes the result.
                if (Element == null)
                {
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                Element.Name = _innerElement.Name;
                // Columns are cleared and refilled so the original list instance is kept, whereas
                // DataSources and Items below are assigned by reference and end up shared with the
                // working copy.
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.Device = _innerElement.Device;
                Element.DataSources = _innerElement.DataSources;
                Element.Items = _innerElement.Items;
                Element.DataSourceType = _innerElement.DataSourceType;
                Element.MaxItems = _innerElement.MaxItems;
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;

                Element.IsEnabled = _innerElement.IsEnabled;

                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// FormToElement runs first so the preview query uses the current form values; TaskRunner
        /// shows the querying message while the helper fetches, and Handle is applied to its
        /// result.
        /// </summary>
        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FormToElement();
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_QueryingData"), async () => { await _elementInfoHelper.GetPreviewDataAsync(_cts.Token).ConfigureAwait(true); })
                    .ConfigureAwait(true))
                    .Handle();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Cancels any earlier query, stores the chosen device (or the simulated one when that box
        /// is checked) and disables the source combo until the exposed sources arrive.
        /// </summary>
        private async void OnObdenixComboboxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (ObdenixsComboBox.SelectedItem == null)
                {
                    return;
                }

                await CancelRunningTasks().ConfigureAwait(true);

                var device = (ObdenixDevice)ObdenixsComboBox.SelectedItem;

                // IsChecked is a nullable bool, so both HasValue and Value must be true.
                if (SimulateBoxCheckBox.IsChecked.HasValue is true && SimulateBoxCheckBox.IsChecked.Value is true)
                {
                    _innerElement.Device = new ObdenixDevice { IPAddress = SimulatedHostTextBox.Text, Username = "pbadmin", Password = "pbadmin" };
                }
                else
                {
                    _innerElement.Device = device;
                }

                DataSourceComboBox.IsEnabled = false;

                var response = await DeviceHelper.GetExposedDataSourcesAsync(device, _cts.Token).ConfigureAwait(true);
                _exposedDataSources = response.ExposedDataSources;
                // With no exposed sources the list is emptied and the combo stays disabled.
                if (_exposedDataSources.Length == 0)
                {
                    AvailableDataSources.Clear();
                    return;
                }

                DataSourceComboBox.IsEnabled = true;

                UpdateDataSourceComboBox(_exposedDataSources);

                // A new element or a different device selects the first source. Otherwise the
                // saved sources are restored, and a failure there, such as a saved name missing
                // from the device, is ignored.
                if (Editing is false || device.Equals(_innerElement.Device) is false)
                {
                    DataSourceComboBox.SelectedIndex = 0;
                }
                else
                {
                    try
                    {
                        SelectDataSources(Element.DataSources, DataSourceTypeComboBox.SelectedIndex == 0 ? ObdenixDataSourceType.Variable : ObdenixDataSourceType.List);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
            catch (HttpRequestException)
            {
                // If the device and type still match the saved element, its saved sources are
                // shown in a disabled combo. For a new element Element is null, the check throws
                // and the inner catch skips it, so the message is still shown.
                try
                {
                    if (_innerElement.Device.Equals(Element.Device) && _innerElement.DataSourceType == Element.DataSourceType)
                    {
                        UpdateDataSourceComboBox(_innerElement.DataSources);
                        SelectDataSources(Element.DataSources, DataSourceTypeComboBox.SelectedIndex == 0 ? ObdenixDataSourceType.Variable : ObdenixDataSourceType.List);
                        DataSourceComboBox.IsEnabled = false;
                    }
                }
                catch
                {
                    // ignored
                }

                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixDataDialog_TheSelectedObdenixCouldNotBeReached_"));
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Both collections are emptied first, then only items of the current type are kept; for
        /// example, two Variable sources and one List source with type Variable leave two entries.
        /// </summary>
        private void UpdateDataSourceComboBox(IEnumerable<ObdenixApiDataSource> items)
        {
            SelectedDataSources.Clear();
            AvailableDataSources.Clear();
            foreach (var item in items)
            {
                if (item.DataSourceType == _innerElement.DataSourceType)
                {
                    AvailableDataSources.Add(item);
                }
            }
        }

        /// <summary>
        /// In Variable mode each saved name is looked up with First, so a name the device no longer
        /// exposes throws InvalidOperationException for the caller to catch. The exposed instances
        /// are used so they match the combo's items.
        /// </summary>
        private void SelectDataSources(IEnumerable<ObdenixApiDataSource> items, ObdenixDataSourceType type)
        {
            if (type is ObdenixDataSourceType.Variable)
            {
                SelectedDataSources.Clear();
                foreach (var apiDataSource in items)
                {
                    SelectedDataSources.Add(_exposedDataSources.First(ds => ds.Name.Equals(apiDataSource.Name, StringComparison.InvariantCulture)));
                }

                DataSourceComboBox.SelectedItems = SelectedDataSources;
            }
            else
            {
                // In List mode the first saved source becomes the single selection, and an empty
                // list throws.
                SelectedDataSource = items.First();
                DataSourceComboBox.SelectedItem = SelectedDataSource;
            }
        }

        /// <summary>
        /// Cancels pending queries and releases the preview helper. If OnLoaded failed before the
        /// helper was created, the resulting exception is logged instead of being thrown.
        /// </summary>
        private void OnClosed(object sender, EventArgs args)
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
        /// The checks run in order and stop at the first failure with a MessageException; the
        /// working copy is changed only after all of them pass.
        /// </summary>
        private void FormToElement()
        {
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text.Trim(), out var validName))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
            }

            // The length is checked after cleaning, so a one-character name such as "a" is
            // rejected.
            if (validName.Length < 2)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas"));
            }

            var data = ObdenixProject.Package.Data;
            // Only new elements are checked against existing names, since editing keeps the
            // original name locked.
            if (Editing is false && data.Elements[validName] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            ObdenixDevice device;
            // A checked simulate box takes precedence over the combo's device.
            if (SimulateBoxCheckBox.IsChecked is true)
            {
                device = GetSimulatedDevice();
            }
            else if (ObdenixsComboBox.SelectedItem is ObdenixDevice obdenixDevice)
            {
                device = obdenixDevice;
            }
            else
            {
                throw new MessageException(ResourcesHelper.GetValue("EditObdenixDataDialog_PleaseSelectAObdenixBox_IfNoneAreShown_MakeSureYouAddedThe"));
            }

            if (SelectedDataSources.Count == 0 && DataSourceComboBox.SelectedItem == null)
            {
                throw new MessageException(ResourcesHelper.GetValue("EditObdenixDataDialog_PleaseSelectADataSource_IfNoneAreAvailableMakeSure_TheDataSo"));
            }

            // Only List needs a row limit that fits in a ushort (0 to 65535), so "70000" is
            // refused; the value stored below comes from MaxRowsTextBox.MaxRows, not from the
            // parsed number.
            if (!ushort.TryParse(MaxRowsTextBox.Text, out var maxRows) && DataSourceTypeComboBox.SelectedIndex == 1)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_YouNeedToDefineAValidValueAsMax_RowsToRetrieveForTheListData"));
            }

            _innerElement.Name = validName;
            // Variable elements keep whatever MaxItems they already had.
            if (DataSourceTypeComboBox.SelectedIndex == 1)
            {
                _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
            }

            _innerElement.Device = device;
            _innerElement.DataSourceType = DataSourceTypeComboBox.SelectedIndex switch
            {
                0 => ObdenixDataSourceType.Variable,
                1 => ObdenixDataSourceType.List,
                _ => throw new ArgumentException(ResourcesHelper.GetValue("_General_UnknownDataSourceType_")),
            };

            _innerElement.DataSources.Clear();
            if (_innerElement.DataSourceType is ObdenixDataSourceType.Variable)
            {
                foreach (var dataSource in SelectedDataSources)
                {
                    // The type check skips null entries in the selection.
                    if (dataSource is ObdenixApiDataSource apiDataSource)
                    {
                        _innerElement.DataSources.Add(apiDataSource);
                    }
                }
            }
            else
            {
                _innerElement.DataSources.Add(SelectedDataSource);
            }
        }

        private Task CancelRunningTasks()
        {
            // The source is replaced on the calling thread before the caller continues, so each
            // handler reads its own live token; the old source is cancelled and then disposed on
            // a worker thread.
            var previous = _cts;
            _cts = new CancellationTokenSource();
            _ = Task.Run(() =>
            {
                previous.Cancel();
                previous.Dispose();
            });
            // The returned task is already complete, so callers continue at once without waiting
            // for the old source to be cancelled.
            return Task.CompletedTask;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI outside the dialog; setting Handled stops the default
            // navigation.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Builds a new device each call, with both its name and address taken from the host text.
        /// </summary>
        private ObdenixDevice GetSimulatedDevice()
        {
            return new ObdenixDevice { IPAddress = SimulatedHostTextBox.Text, Name = SimulatedHostTextBox.Text, Username = "pbadmin", Password = "pbadmin" };
        }

        /// <summary>
        /// Each change of the host text updates the reused simulated device and queries it again,
        /// cancelling the previous query so only the latest can complete. The saved selection is
        /// then tried whatever Editing is; for a new element Element is null and the failure is
        /// ignored.
        /// </summary>
        private async void SimulatedHostTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (simulatedDevice == null)
            {
                simulatedDevice = GetSimulatedDevice();
            }
            else
            {
                simulatedDevice.IPAddress = SimulatedHostTextBox.Text;
            }

            try
            {
                await CancelRunningTasks().ConfigureAwait(true);

                var device = _innerElement.Device;

                DataSourceComboBox.IsEnabled = false;

                var response = await DeviceHelper.GetExposedDataSourcesAsync(simulatedDevice, _cts.Token).ConfigureAwait(true);
                _exposedDataSources = response.ExposedDataSources;
                if (_exposedDataSources.Length == 0)
                {
                    AvailableDataSources.Clear();
                    return;
                }

                DataSourceComboBox.IsEnabled = true;

                UpdateDataSourceComboBox(_exposedDataSources);

                try
                {
                    SelectDataSources(Element.DataSources, DataSourceTypeComboBox.SelectedIndex == 0 ? ObdenixDataSourceType.Variable : ObdenixDataSourceType.List);
                }
                catch
                {
                    // ignored
                }
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
            catch (HttpRequestException)
            {
                // Same fallback as for device selection: the saved sources are shown only when the
                // device and type match Element, and the error message is shown in every case.
                try
                {
                    if (_innerElement.Device.Equals(Element.Device) && _innerElement.DataSourceType == Element.DataSourceType)
                    {
                        UpdateDataSourceComboBox(_innerElement.DataSources);
                        SelectDataSources(Element.DataSources, DataSourceTypeComboBox.SelectedIndex == 0 ? ObdenixDataSourceType.Variable : ObdenixDataSourceType.List);
                        DataSourceComboBox.IsEnabled = false;
                    }
                }
                catch
                {
                    // ignored
                }

                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixDataDialog_TheSelectedObdenixCouldNotBeReached_"));
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }
    }
}
