/*
 * Runs the WPF dialog that creates or edits a Modbus list data source together with its Modbus
 * connection. The dialog works on clones of the caller's element and connection: OnLoaded fills
 * the form from them, FormToInnerElement and FormToInnerConnection read the form back, and only
 * OnOKButtonClick copies the results onto Element. A ModbusListElementInfoHelper built in OnLoaded
 * is shared with the columns grid and the preview loader, and it is disposed when the window
 * closes. The _initialization flag stops LoadDataFormatUI from running while OnLoaded sets control
 * values in code.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer
{
    public partial class EditModbusDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// True only while OnLoaded assigns control values; selection-change handlers still fire
        /// then, but LoadDataFormatUI returns early, and OnLoaded calls it once after the flag is
        /// cleared.
        /// </summary>
        private bool _initialization = false;

        /// <summary>
        /// Working copies edited by the form; the caller's Element stays unchanged unless OK
        /// succeeds, so Cancel needs no rollback.
        /// </summary>
        private ModbusListElementInfo _innerElement;
        private ModbusConnectionInfo _innerConnection;

        /// <summary>
        /// Set only by the constructor when an existing element is passed; it locks the name box,
        /// skips name validation and makes OnLoaded initialise the helper's data table.
        /// </summary>
        internal bool Editing
        {
            get;
        }
        /// <summary>
        /// The setter casts to ModbusConnectionInfo, so a non-null value of another connection type
        /// throws InvalidCastException; before OnLoaded the helper is still null and only the field
        /// is stored.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set
            {
                _innerConnection = (ModbusConnectionInfo)value;
                if (_elementInfoHelper != null)
                {
                    _elementInfoHelper.InnerConnection = _innerConnection;
                }
            }
        }
        /// <summary>
        /// The caller's object, which is never null after construction and is written only in
        /// OnOKButtonClick.
        /// </summary>
        internal ModbusListElementInfo Element
        {
            get;
            private set;
        }

        /// <summary>
        /// Opens the dialog for a new data source.
        /// </summary>
        internal EditModbusDataDialog() : this(null)
        {
        }

        internal EditModbusDataDialog(ModbusListElementInfo element)
        {
            InitializeComponent();

            // For packages of type Data, the reload indicator and its separator are hidden.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }

            if (element != null)
            {
                Element = element;
                Editing = true;
            }
            else
            {
                Element = new ModbusListElementInfo();
            }
            // Element is never null here, but its Connection may be, leaving _innerConnection null
            // until OnLoaded replaces it with a new ModbusConnectionInfo.
            _innerElement = (ModbusListElementInfo)Element?.Clone();
            _innerConnection = (ModbusConnectionInfo)_innerElement?.Connection?.Clone();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Each name is parsed back to its enum value so the combo boxes hold enum values,
                // which the "SelectedItem is ..." checks elsewhere depend on.
                foreach (string function in Enum.GetNames(typeof(ModbusDatasourceFunctionCode)))
                {
                    FunctionCodeComboBox.Items.Add(Enum.Parse(typeof(ModbusDatasourceFunctionCode), function));
                }
                foreach (string format in Enum.GetNames(typeof(DataFormat)))
                {
                    DataFormatComboBox.Items.Add(Enum.Parse(typeof(DataFormat), format));
                }
                foreach (string order in Enum.GetNames(typeof(ByteOrder)))
                {
                    DataByteOrderComboBox.Items.Add(Enum.Parse(typeof(ByteOrder), order));
                }

                if (_innerElement == null)
                {
                    _innerElement = new ModbusListElementInfo();
                }
                if (_innerConnection == null)
                {
                    _innerConnection = new ModbusConnectionInfo();
                }

                // Created only after both working copies are non-null; from here on the
                // InnerConnection setter forwards new connections to it.
                _elementInfoHelper = new ModbusListElementInfoHelper(_innerElement, _innerConnection);

                LoadConnection();

                ModbusListColumnsGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    NameTextBox.IsEnabled = false;
                    _elementInfoHelper.InitDataTable();
                }
                else
                {
                    NameTextBox.Focus();
                }

                _initialization = true;

                NameTextBox.Text = _innerElement.Name;
                
                // FunctionCode is stored as a byte and cast back to the enum so the selection
                // matches an item; this still fires the function-code handler, which sets the
                // datapoint limit and format panel visibility.
                FunctionCodeComboBox.SelectedItem = (ModbusDatasourceFunctionCode)_innerElement.FunctionCode;
                StartMemoryAddressTextBox.Text = _innerElement.StartMemoryAddress.ToString();
                NumberOfDatapointsTextBox.Text = _innerElement.NumberOfDatapoints.ToString();
                DataFormatComboBox.SelectedItem = _innerElement.DataFormat;
                DataSignedCheckBox.IsChecked = _innerElement.DataSigned;
                DataByteOrderComboBox.SelectedItem = _innerElement.DataByteOrder;

                _initialization = false;

                // Runs with the flag cleared, so the sign and byte-order panels match the loaded
                // format and function code.
                LoadDataFormatUI();
            });
        }

        private void OnWindowClosed(object sender, EventArgs args)
        {
            if (_elementInfoHelper != null)
            {
                _elementInfoHelper?.Dispose();
            }
        }
        private void OnFunctionCodeComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is System.Windows.Controls.ComboBox comboBox)
                {
                    if (comboBox.SelectedItem is ModbusDatasourceFunctionCode functionCode)
                    {
                        // Coils and discrete inputs are bit values read up to 2000 at a time and
                        // have no data format; input and holding registers are read up to 125 at a
                        // time and show the format options.
                        switch (functionCode)
                        {
                            case ModbusDatasourceFunctionCode.COILS:
                            case ModbusDatasourceFunctionCode.DISCRETEINPUTS:
                                NumberOfDatapointsTextBox.MaxValue = 2000;
                                DataFormatStackPanel.Visibility = Visibility.Collapsed;
                                break;
                            case ModbusDatasourceFunctionCode.INPUTREGISTERS:
                            case ModbusDatasourceFunctionCode.HOLDINGREGISTERS:
                                NumberOfDatapointsTextBox.MaxValue = 125;
                                DataFormatStackPanel.Visibility = Visibility.Visible;
                                break;
                        }

                        LoadDataFormatUI();
                    }
                }
            });
        }
        private void OnDataFormatComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender.Equals(DataFormatComboBox))
                {
                    LoadDataFormatUI();
                }
            });
        }

        /// <summary>
        /// The sign and byte-order panels copy DataFormatStackPanel's visibility instead of
        /// becoming Visible, so both stay hidden for coil functions; e.g. HOLDINGREGISTERS with
        /// FloatingPoint hides the sign panel and shows the byte-order panel.
        /// </summary>
        private void LoadDataFormatUI()
        {
            if (_initialization)
            {
                return;
            }

            if (DataFormatComboBox.SelectedItem is DataFormat dataFormat)
            {
                switch (dataFormat)
                {
                    case DataFormat.Decimal:
                        DataSignStackPanel.Visibility = DataFormatStackPanel.Visibility;
                        DataByteOrderStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    case DataFormat.FloatingPoint:
                        DataSignStackPanel.Visibility = Visibility.Collapsed;
                        DataByteOrderStackPanel.Visibility = DataFormatStackPanel.Visibility;
                        break;
                }
            }
        }

        /// <summary>
        /// Passing true skips the name checks and the element's Validate call, so a preview can
        /// load before a valid name is entered; field parsing, the even-count rule and connection
        /// validation still apply.
        /// </summary>
        public async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (!FormToInnerElement(true) || !FormToInnerConnection())
                {
                    return;
                }

                // TaskRunner runs the preview fetch with a cancellation token under the loading
                // message, and Handle processes its result.
                _ = (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditModbusDataDialog_LoadingModbusData_"), async cancellationToken =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                }).ConfigureAwait(true)).Handle();
            });
        }

        /// <summary>
        /// Both form reads must succeed before UpdateConnection may prompt about shared
        /// connections; any failure or a cancelled prompt leaves the dialog open with Element
        /// unchanged.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!FormToInnerElement() || !FormToInnerConnection())
                {
                    return;
                }

                // Element is passed rather than the copy, so the reference check uses the data
                // source's existing name.
                if (!UpdateConnection(Element, _innerConnection))
                {
                    return;
                }

                // Assigned after UpdateConnection, which may have renamed the connection or
                // cleared its Id for the "create new" choice.
                Element.Connection = _innerConnection;
                Element.Name = _innerElement.Name;
                Element.FunctionCode = _innerElement.FunctionCode;
                Element.StartMemoryAddress = _innerElement.StartMemoryAddress;
                Element.NumberOfDatapoints = _innerElement.NumberOfDatapoints;
                Element.DataByteOrder = _innerElement.DataByteOrder;
                Element.DataFormat = _innerElement.DataFormat;
                Element.DataSigned = _innerElement.DataSigned;

                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;

                // Columns and Items are assigned as references from the working copy, not copied
                // element by element.
                Element.Columns = _innerElement.Columns;
                Element.Items = _innerElement.Items;

                DialogResult = true;
            });
        }
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// Shows an error and leaves the fields as they are when there is no connection; port and
        /// unit id are formatted with the invariant culture.
        /// </summary>
        public void LoadConnection()
        {
            this.TryRun(() =>
            {
                if (_innerConnection == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadConnection_ConnectionNotFound_"));
                    return;
                }

                HostnameCodeTextBox.Text = _innerConnection.Server;
                PortTextBox.Text = _innerConnection.Port.ToString(CultureInfo.InvariantCulture);
                UnitIdTextBox.Text = _innerConnection.UnitId.ToString(CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Returns false only when the user cancels the prompt; every other path returns true after
        /// possibly renaming the connection or clearing its Id.
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            var allDatasourcesUsingThisConnection = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            // The prompt is considered only when the package holds a connection with this Id and
            // the edited copy differs from it.
            if (MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id] is ConnectionInfo originalConnection && !originalConnection.Equals(innerConnection))
            {
                // The prompt appears when another data source uses the connection; e.g. references
                // {"A","B"} for element "A" gives a count of 2 and prompts, while {"A"} alone does
                // not.
                if ((!allDatasourcesUsingThisConnection.Contains(listElement.Name) && allDatasourcesUsingThisConnection.Count > 0) || allDatasourcesUsingThisConnection.Count > 1)
                {
                    string allDatasourcesUsingTheConnectionString = "";
                    foreach (var str in allDatasourcesUsingThisConnection)
                    {
                        allDatasourcesUsingTheConnectionString += "\r\n" + str;
                    }
                    int result = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + allDatasourcesUsingTheConnectionString,
                        new Dictionary<string, int>() { { ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, { ResourcesHelper.GetValue("_General_Cancel"), 0 } });
                    // A result of 0 means Cancel; any value at or below zero aborts the OK action.
                    if (result <= 0)
                    {
                        return false;
                    }
                    else if (result == 2)
                    {
                        // "Create new" gives the copy a name derived from the element name and
                        // clears its Id, so it no longer carries the shared connection's Id;
                        // "Update all" keeps both Id and name.
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        innerConnection.Id = null;
                        return true;
                    }
                    return true;
                }
            }

            // Reached when no prompt was needed, for example when the connection is unchanged,
            // missing from the package, or used only by this element.
            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);

            return true;
        }

        /// <summary>
        /// With ignoreValidation true, the name checks and the final Validate call are skipped, but
        /// every field must still parse.
        /// </summary>
        private bool FormToInnerElement(bool ignoreValidation = false)
        {
            DataInfo dataInfo = ObdenixProject.Package.Data;

            if (!Editing && !ignoreValidation)
            {
                // On success the cleaned name replaces the typed text, so the duplicate check
                // below uses the cleaned form.
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string cleanName))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return false;
                }
                NameTextBox.Text = cleanName;
                _innerElement.Name = cleanName;

                if (Editing)
                {
                    if (!dataInfo.Elements.Where(e => !e.Equals(Element)).ToList().IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                        return false;
                    }
                }
                else
                {
                    // The name indexer returns null when no element has that name, so any non-null
                    // result is a duplicate.
                    if (dataInfo.Elements[NameTextBox.Text] != null)
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                        return false;
                    }
                }
            }

            if (FunctionCodeComboBox.SelectedItem is ModbusDatasourceFunctionCode functionCode)
            {
                // The enum is stored as its byte value, matching the cast back in OnLoaded.
                _innerElement.FunctionCode = (byte)functionCode;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_CouldNotSaveTheDataFormat_"));
                return false;
            }
            // Only 0 to 65535 parses; empty text or an out-of-range value aborts with an error.
            if (ushort.TryParse(StartMemoryAddressTextBox.Text, out ushort startMemoryAddress))
            {
                _innerElement.StartMemoryAddress = startMemoryAddress;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditModbusDataDialog_InternalError_CouldNotSaveStartAddress_"));
                return false;
            }
            if (ushort.TryParse(NumberOfDatapointsTextBox.Text, out ushort numberOfDatapoints))
            {
                _innerElement.NumberOfDatapoints = numberOfDatapoints;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditModbusDataDialog_InternalError_CouldNotSaveTheNumberOfDatapoints_"));
                return false;
            }

            if (DataFormatComboBox.SelectedItem is DataFormat dataFormat)
            {
                _innerElement.DataFormat = dataFormat;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_CouldNotSaveTheDataFormat_"));
                return false;
            }

            // An indeterminate (null) checkbox state is stored as false.
            _innerElement.DataSigned = DataSignedCheckBox.IsChecked.GetValueOrDefault();

            if (DataByteOrderComboBox.SelectedItem is ByteOrder dataByteOrder)
            {
                _innerElement.DataByteOrder = dataByteOrder;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditModbusDataDialog_InternalError_CouldNotSaveByteOrder_"));
                return false;
            }

            // This check also runs for coil functions, whose format panel is hidden but still has
            // a selected value; e.g. 5 datapoints are rejected, 6 pass.
            if (_innerElement.DataFormat == DataFormat.FloatingPoint)
            {
                if (_innerElement.NumberOfDatapoints % 2 != 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNumberOfDataPointsReadMustBeEvenToBeInterpretedAsAFloatin"));
                    return false;
                }
            }

            // The preview path returns here, before the element's own validation.
            if (ignoreValidation)
            {
                return true;
            }

            // All validation errors are joined into one message below a heading line, and any
            // error blocks saving.
            var validationResults = new ValidationResultCollection();
            _innerElement.Validate(validationResults);

            if (validationResults.Errors.Count > 0)
            {
                var x = new StringBuilder();
                x.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                x.AppendLine();

                foreach (var error in validationResults.Errors)
                {
                    x.AppendLine(error.Message);
                }

                MessageBoxHelper.ShowError(this, x.ToString());

                return false;
            }

            return true;
        }
        /// <summary>
        /// The server text is copied unparsed; the port must parse as 0 to 65535 and the unit id as
        /// a byte, 0 to 255, so "300" fails. Unlike the element, the connection is always
        /// validated.
        /// </summary>
        private bool FormToInnerConnection()
        {
            _innerConnection.Server = HostnameCodeTextBox.Text;
            if (ushort.TryParse(PortTextBox.Text, out ushort port))
            {
                _innerConnection.Port = port;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditModbusDataDialog_InternalError_CouldNotSavePort_"));
                return false;
            }
            if (byte.TryParse(UnitIdTextBox.Text, out byte unitId))
            {
                _innerConnection.UnitId = unitId;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditModbusDataDialog_InternalError_CouldNotSaveUnitID_"));
                return false;
            }

            var validationResults = new ValidationResultCollection();
            _innerConnection.Validate(validationResults);

            if (validationResults.Errors.Count > 0)
            {
                var x = new StringBuilder();
                x.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                x.AppendLine();

                foreach (var error in validationResults.Errors)
                {
                    x.AppendLine(error.Message);
                }

                MessageBoxHelper.ShowError(this, x.ToString());

                return false;
            }

            return true;
        }
        /// <summary>
        /// Opens the link's absolute URI and marks the event handled so WPF does not navigate
        /// itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        #region Variables
        /// <summary>
        /// Null until OnLoaded creates it; the InnerConnection setter and OnWindowClosed check for
        /// null before using it.
        /// </summary>
        private ModbusListElementInfoHelper _elementInfoHelper;
        #endregion
    }
}
