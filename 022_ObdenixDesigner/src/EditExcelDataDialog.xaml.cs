/*
 * Creates or edits an Excel list data element through a dialog that works on copies. The
 * constructor clones the element and its connection, and OnLoaded wraps those copies in an
 * ExcelListElementInfoHelper that the columns grid shares. LoadWorksheets reads worksheet names
 * into WorksheetCombo on demand, FormToElement copies the form into the working element, and the
 * load button fetches preview data through the helper. OK requires that preview and settles
 * shared-connection conflicts in UpdateConnection. It then either hands the copy back as Element
 * or copies its fields onto the original, and OnClosed disposes the helper.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditExcelDataDialog.xaml
    /// </summary>
    public partial class EditExcelDataDialog : ISharedConnectionDialog
    {
        /// <summary>
        /// True once a worksheet load has started for the current resource. Both resource changes
        /// and failed loads reset it, so opening the dropdown loads again.
        /// </summary>
        private bool _worksheetsLoaded;
        /// <summary>
        /// Resource type from the previous selector change. It decides whether a new change can
        /// reload worksheets at once.
        /// </summary>
        private FileSourceType _selectedResourceType;

        /// <summary>
        /// Working copy the form writes into. The original Element changes only in OnOKButtonClick.
        /// </summary>
        private ExcelListElementInfo _innerElement;
        private ExcelListElementInfoHelper _elementInfoHelper;
        private ConnectionInfo _innerConnection;

        public static IEnumerable<Type> GetSupportedConnections()
        {
            // Connection kinds this dialog can use as a data source. A new list is built on each
            // call.
            var list = new List<Type>
            {
                typeof(ExcelConnectionInfo),
                typeof(UrlResourceConnectionInfo),
                typeof(NetworkShareFileDirectResourceConnectionInfo),
                typeof(MicrosoftGraphConnectionInfo),               
            };

            return list;
        }

        #region CTOR
        #region private

        /// <summary>
        /// True only when the constructor received a non-null element.
        /// </summary>
        private bool Editing { get; }

        #endregion



        #region internal/public

        internal ExcelListElementInfo Element { get; private set; }

        public ConnectionInfo InnerConnection { get => _innerConnection; set => _innerConnection = value; }


        #endregion
        #endregion



        internal EditExcelDataDialog()
        {
            InitializeComponent();

            // Data packages hide the reload indicator and its separator.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }

        }

        internal EditExcelDataDialog(ExcelListElementInfo element) : this()
        {
            // A null element leaves the dialog in create mode, with Editing false and Element
            // null.
            if (element == null)
            {
                return;
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditExcelDataDialog_EditExcelData");

            Editing = true;


            // Only connection-backed resources carry a connection. For any other resource this
            // stays null, and UpdateConnection then has nothing to reconcile.
            _innerConnection = ((element.Resource as ConnectionResourceInfo)?.Connection?.Clone() as ConnectionInfo);


            _innerElement = element.Clone() as ExcelListElementInfo;

            Element = element;
        }

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_innerElement == null)
                {
                    _innerElement = new ExcelListElementInfo();
                }

                // The helper is created once, over the working element and connection. Later steps
                // update its InnerConnection instead of replacing it.
                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new ExcelListElementInfoHelper(_innerElement, _innerConnection);
                }

                ExcelListColumnsGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    ResourceSelector.ResourceToForm(_innerElement.Resource);

                    ResourceSelector.InnerConnection = InnerConnection;

                    _elementInfoHelper.InitDataTable();


                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;

                    // An empty stored range means the whole sheet, shown as Select All with the
                    // range box disabled.
                    SelectAllCheckBox.IsChecked = string.IsNullOrEmpty(Element.Range);
                    RangeTextBox.IsEnabled = !SelectAllCheckBox.IsChecked.Value;
                    RangeTextBox.Text = Element.Range;

                    SwitchRowsColsCheckBox.IsChecked = Element.SwitchRowCol;

                    WorksheetCombo.Items.Clear();
                    // Only the saved sheet name is listed, so it shows without reading the file.
                    // _worksheetsLoaded stays false, so opening the dropdown loads the real list.
                    WorksheetCombo.Items.Add(Element.WorkSheetName);
                    WorksheetCombo.SelectedIndex = 0;

                    ColumnNamesInFirstRowCheckBox.IsChecked = _innerElement.ColumnNamesInFirstRow;
                }
                else
                {
                    ResourceSelector.SetSelectedValue(FileSourceType.File);
                    // New elements default to Unicode column names and a file source.
                    _innerElement.UseUnicodeColumNames = true;
                    NameTextBox.Focus();

                }

                ResourceSelector.LoadConnection();

                // Subscribed after the initial setup, so the setup calls above do not reach
                // ResourceSelectorValueChanged and clear the form.
                ResourceSelector.ValueChanged += ResourceSelectorValueChanged;
            });
        }


        private async void ResourceSelectorValueChanged(object sender, ResourceSelector.ResourceSelectorEventArgs e)
        {
            ExcelListColumnsGrid.Clear();
            WorksheetCombo.Items.Clear();
            _elementInfoHelper.ClearPreviewData();

            // Worksheets reload at once only for a repeat of the same non-URL, non-network-share
            // type. Example: File then File reloads, while File then URL just marks the list
            // unloaded for the next dropdown open.
            if (e.ResourceInfoType != FileSourceType.URL && e.ResourceInfoType != FileSourceType.NetworkShareFileDirect &&
                e.ResourceInfoType == _selectedResourceType)
            {
                _worksheetsLoaded = true;
                await LoadWorksheets().ConfigureAwait(false);
            }
            else 
            {
                _worksheetsLoaded = false;
            }

            _selectedResourceType = e.ResourceInfoType;
        }

        private async void LoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A selector that fails validation clears the preview. OK then refuses to close
                // until data is loaded again.
                if (!ResourceSelector.Validate(out string text))
                {
                    _elementInfoHelper.ClearPreviewData();

                    MessageBoxHelper.ShowError(this, text);
                    return;
                }

                // May throw a MessageException for a missing worksheet or a bad range. The outer
                // catch shows that text and clears the preview.
                FormToElement();

                var taskRunnerResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditExcelDataDialog_LoadingExcelData_"), async (cancellationToken) =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                }).ConfigureAwait(true);

                taskRunnerResult.Handle(() =>
                {
                    // Runs once the preview fetch finishes. Validation errors of the working
                    // element are listed one per line, and the preview is cleared so OK stays
                    // blocked.
                    var validationResult = new ValidationResultCollection();
                    _innerElement.Validate(validationResult);

                    if (validationResult.Errors.Count > 0)
                    {
                        var message = new StringBuilder();
                        message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        message.AppendLine();

                        foreach (var error in validationResult.Errors)
                        {
                            message.AppendLine(error.Message);
                        }

                        MessageBoxHelper.ShowError(this, message.ToString());

                        _elementInfoHelper.ClearPreviewData();
                    }
                });

                // Errors from the fetch itself are reported the same way, and the preview is
                // discarded.
                if (taskRunnerResult.IsFaulted)
                {
                    var message = new StringBuilder();
                    message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    message.AppendLine();

                    foreach (var error in taskRunnerResult.Errors)
                    {
                        message.AppendLine(error.Message);
                    }

                    MessageBoxHelper.ShowError(this, message.ToString());

                    _elementInfoHelper.ClearPreviewData();
                }
            }
            catch (Exception exception)
            {
                var message = new StringBuilder();

                message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                message.AppendLine();
                message.AppendLine(exception.Message);

                MessageBoxHelper.ShowError(this, message.ToString());

                _elementInfoHelper.ClearPreviewData();
            }
        }


        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Validates and normalises the name. Example: " a" trims to one character, so the
                // shorter message about needing at least two characters is chosen.
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var outputString))
                {
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                // The cleaned name is written back before FormToElement, so the element takes the
                // cleaned form.
                NameTextBox.Text = outputString;


                FormToElement();

                // Columns come from the last preview, so OK needs a successful Load Data first.
                if (_elementInfoHelper.LastPreviewData == null ||
                    !_elementInfoHelper.LastPreviewData.HasData())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                var package = ObdenixProject.Package;

                var data = package.Data;
                // Only new elements are checked for a clash, because the name box is disabled
                // while editing.
                if (!Editing && data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    return;
                }

                // A false result means the user cancelled the connection prompt, and the dialog
                // stays open.
                if (!UpdateConnection(_innerElement, _innerConnection))
                {
                    return;
                }

                if (_innerElement.Resource is ConnectionResourceInfo connection)
                {
                    // The resource and the element are pointed at the same connection instance.
                    connection.Connection = _innerConnection;
                    _innerElement.Connection = _innerConnection;
                }

                if (!Editing)
                {
                    // In create mode the working copy itself becomes the result.
                    Element = _innerElement;

                    DialogResult = true;

                    return;
                }


                // In edit mode, fields are copied onto the original object, so any holder of that
                // reference sees the change. Columns and Items are replaced in full.
                Element.Name = _innerElement.Name;

                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);

                Element.ColumnNamesInFirstRow = _innerElement.ColumnNamesInFirstRow;

                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.MaxItems = _innerElement.MaxItems;

                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);

                Element.Value = _innerElement.Value;
                Element.Resource = _innerElement.Resource;
                Element.Connection = _innerElement.Connection;

                Element.Range = _innerElement.Range;
                Element.SwitchRowCol = _innerElement.SwitchRowCol;
                Element.WorkSheetName = _innerElement.WorkSheetName;
                Element.UseUnicodeColumNames = _innerElement.UseUnicodeColumNames;


                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Disposal errors are only logged, so closing always completes.
                _elementInfoHelper.Dispose();
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        public void LoadConnection()
        {
            // Pushes the dialog's current connection into the selector and has it reload.
            ResourceSelector.InnerConnection = _innerConnection;
            ResourceSelector.LoadConnection();
        }

        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            // Without a connection there is nothing shared to reconcile.
            if (innerConnection == null)
                return true;


            var datasources = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);

            var connection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
            // A prompt can appear only when the edited connection differs from the one stored in
            // the package under the same Id.
            if (connection != null && !connection.Equals(innerConnection))
            {
                // The prompt appears when another data source uses the connection. Example:
                // references ["Sales"] for element "Sales" give no prompt, while ["Sales",
                // "Stock"] prompt.
                if ((!datasources.Contains(listElement.Name) && datasources.Count > 0) || datasources.Count > 1)
                {
                    var ob = "";

                    foreach (string s in datasources)
                    {
                        ob += "\r\n" + s;
                    }

                    var result = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + ob, new Dictionary<string, int>()
                    {
                        { ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                        { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                        { ResourcesHelper.GetValue("_General_Cancel"), 0 },
                    });

                    // Cancel maps to 0, and anything at or below 0 aborts the OK.
                    if (result <= 0)
                        return false; // Cancel

                    // Create New renames the connection after this element and clears its Id,
                    // detaching it from the shared one. Update All keeps both, so the shared
                    // connection is changed.
                    if (result == 2)
                    {
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        innerConnection.Id = null;
                    }

                    return true;
                }
            }

            // With no conflict, the connection is renamed after this element.
            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);

            return true;
        }

        #endregion



        #region Private Methods

        private void FormToElement()
        {
            var resource = ResourceSelector.FormToResource();

            // A null resource leaves the working element unchanged.
            if (resource == null)
            {
                return;
            }

            if (WorksheetCombo.Text.IsNullOrEmpty())
            {
                throw new MessageException(ResourcesHelper.GetValue("EditExcelDataDialog_PleaseSelectWorksheet"));
            }

            if (!SelectAllCheckBox.IsChecked.Value)
            {
                string range = RangeTextBox.Text;
                if (range.IsNullOrEmpty())
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditExcelDataDialog_PleaseEnterRange"));
                }

                // Accepts four forms, all uppercase: "A1:C10", "B2", "A:C" and "1:5". Lowercase
                // "a1" is rejected because the pattern ignores no case.
                Regex excelRangeRegex = new Regex(@"^([A-Z]+[1-9][0-9]*):([A-Z]+[1-9][0-9]*)$|^([A-Z]+[1-9][0-9]*)$|^([A-Z]+:[A-Z]+)$|^([1-9][0-9]*:[1-9][0-9]*)$");
                if (!excelRangeRegex.IsMatch(range))
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditExcelDataDialog_PleaseEnterAValidRangeValidValuesAre"));
                }
            }

            // The selector's connection becomes the dialog's and the helper's, so the preview and
            // OK use the same instance.
            _innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;

            _innerElement.Name = NameTextBox.Text;
            _innerElement.Resource = resource;
            _innerElement.Range = !SelectAllCheckBox.IsChecked.Value ? RangeTextBox.Text : string.Empty;
            // MaxItems is always reset to "0" here.
            _innerElement.MaxItems = "0";
            // An indeterminate checkbox counts as column names in the first row.
            _innerElement.ColumnNamesInFirstRow = ColumnNamesInFirstRowCheckBox.IsChecked.GetValueOrDefault(true);
            _innerElement.SwitchRowCol = SwitchRowsColsCheckBox.IsChecked.Value;
            _innerElement.WorkSheetName = WorksheetCombo.Text;
        }

        #endregion

        #region More Events

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            // Marked handled so WPF does not also try its own navigation.
            e.Handled = true;
        }

        #endregion

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            RangeTextBox.IsEnabled = !SelectAllCheckBox.IsChecked.Value;
        }

        private async void WorksheetCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before the await, so reopening the dropdown during a load does
                // not start a second one.
                if (!_worksheetsLoaded)
                {
                    _worksheetsLoaded = true;
                    await LoadWorksheets().ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private async void OnLoadWorksheetsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloads whether or not worksheets were already loaded.
                await LoadWorksheets().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }
     

        private async Task LoadWorksheets()
        {
            ResourceInfo resource;
            try
            {
                if (!ResourceSelector.Validate(out string text))
                {
                    // Validation failure goes to the catch below, which resets the flag and shows
                    // the text.
                    throw new MessageException(text);
                }

                resource = ResourceSelector.FormToResource();

                _innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;

                // The work below fills WorksheetCombo directly while running.
                var taskRunnerResult = await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingExcelSheets_"), async (cancellationToken) =>
                {
                    var stream = await resource.GetStream(cancellationToken, _innerConnection).ConfigureAwait(true);

                    // An empty URL response is swapped for a two-line comma-separated text with an
                    // OK row and an invariant-culture timestamp, so the workbook still has content
                    // to open.
                    if (stream.Length == 0 && resource is UrlResourceInfo)
                    {
                        stream.Dispose();
                        var time = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                        stream = new MemoryStream(Encoding.UTF8.GetBytes($"Response,Timestamp\r\nOK,{time}"));
                    }
                    
                    using (var excelEngine = new ExcelEngine())
                    {
                        var excelWorkbook = excelEngine.Excel.Workbooks.Open(stream);

                        WorksheetCombo.Items.Clear();

                        foreach (IWorksheet worksheet in excelWorkbook.Worksheets)
                        {
                            WorksheetCombo.Items.Add(worksheet.Name);
                        }

                        // Reselects the saved sheet when it exists past index 0; otherwise the
                        // first sheet is chosen. Example: sheets [Data, Summary] with saved
                        // "Summary" give 1, and saved "Old" gives IndexOf -1, so 0.
                        var selectedSheetIndex = WorksheetCombo.Items.IndexOf(_innerElement.WorkSheetName) > 0
                            ? WorksheetCombo.Items.IndexOf(_innerElement.WorkSheetName)
                            : 0;

                        WorksheetCombo.SelectedIndex = selectedSheetIndex;

                        stream.Close();
                    }
                }).ConfigureAwait(true);

                taskRunnerResult.Handle();

                // On failure the flag is reset, so the next dropdown open tries again, and every
                // error is listed under one heading.
                if (taskRunnerResult.IsFaulted)
                {
                    _worksheetsLoaded = false;

                    var message = new StringBuilder();
                    message.AppendLine(ResourcesHelper.GetValue("EditExcelDataDialog_CouldNotLoadWorksheet"));
                    message.AppendLine();

                    foreach (var error in taskRunnerResult.Errors)
                    {
                        message.AppendLine(error.Message);
                    }

                    MessageBoxHelper.ShowError(this, message.ToString());
                }
            }
            catch (Exception exception)
            {
                _worksheetsLoaded = false;

                MessageBoxHelper.ShowError(this, exception);
            }
        }
    }
}
