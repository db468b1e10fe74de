/*
 * Lets the user create a CSV list data element or edit an existing one, and load a preview of its
 * columns and rows. Editing works on clones of the element and its connection, so nothing shared
 * changes until OK succeeds. OnLoaded builds the helper and fills the form. Load Data and OK both
 * copy the form into the clone with FormToElement. OK then checks the name, the preview and
 * connection sharing. It returns the clone for a new element, or copies the clone's fields back
 * into the original for an edit.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace Obdenix.Designer
{
    public partial class EditCsvDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Set only by the element constructor, and only for a non-null element; it switches the
        /// dialog between create and edit behaviour.
        /// </summary>
        private bool Editing { get; }

        internal CsvListElementInfo Element { get; private set; }

        /// <summary>
        /// Working copy that the form edits; the caller's Element is touched only when OK succeeds.
        /// </summary>
        private CsvListElementInfo _innerElement;
        
        private CsvListElementInfoHelper _elementInfoHelper;

        /// <summary>
        /// Working connection: for an edit it starts as a clone of the element's connection, and
        /// FormToElement replaces it with whatever the resource selector holds.
        /// </summary>
        private ConnectionInfo _innerConnection;

        public ConnectionInfo InnerConnection
        {
            get
            {
                return _innerConnection;
            }
            set
            {
                _innerConnection = value;
            }
        }

        internal EditCsvDataDialog()
        {
            InitializeComponent();
            // Reload settings are hidden when the package itself is a data package.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        internal EditCsvDataDialog(CsvListElementInfo element)
            : this()
        {
            // A null element leaves Editing false, so the dialog behaves exactly like the create
            // constructor.
            if (element == null) return;

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditCsvDataDialog_EditCSVData");
            Editing = true;
            // The connection is cloned as well, so changing it here does not alter the shared
            // package connection before UpdateConnection has decided how to handle it.
            _innerConnection = (element.Resource as ConnectionResourceInfo)?.Connection?.Clone() as ConnectionInfo;
            _innerElement = (CsvListElementInfo)element.Clone();
            Element = element;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // In create mode there is no clone yet, so an empty element is made here, and the
                // helper wraps whichever element exists.
                if (_innerElement == null)
                {
                    _innerElement = new CsvListElementInfo();
                }

                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new CsvListElementInfoHelper(_innerElement, _innerConnection);
                }

                CsvListColumnsGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    ResourceSelector.ResourceToForm(_innerElement.Resource);
                    ResourceSelector.InnerConnection = InnerConnection;
                    _elementInfoHelper.InitDataTable();
                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;
                    SkipRowsTextBox.Text = _innerElement.RowSkipCount.ToString(CultureInfo.InvariantCulture);
                    // A MaxItems string that does not parse as an integer shows as 0.
                    MaxRowsTextBox.MaxRows = int.TryParse(_innerElement.MaxItems, out var mxr) ? mxr : 0;
                    FirstRowContainsColumnsCheckBox.IsChecked = _innerElement.FirstRowContainsColumns;
                    // A tab is shown as the two characters \t so that FormToElement turns it back
                    // into a tab when the form is read.
                    DelimiterTextBox.Text = _innerElement.Delimiter == '\t'
                                              ? @"\t"
                                              : _innerElement.Delimiter.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    NameTextBox.Focus();
                }

                // New elements always default to text/csv; edited elements keep their stored
                // header unless it is empty.
                if (string.IsNullOrEmpty(ResourceSelector.AcceptHeader) || !Editing)
                {
                    ResourceSelector.AcceptHeader = "text/csv";
                }

                ResourceSelector.LoadConnection();
                // The handler is subscribed only after the connection is loaded, so filling the
                // form does not clear the grid.
                ResourceSelector.ValueChanged += ResourceSelectorValueChanged;
            });
        }

        /// <summary>
        /// A changed resource makes the loaded columns and preview stale, so both are dropped; OK
        /// then refuses until data is loaded again.
        /// </summary>
        private void ResourceSelectorValueChanged(object sender, EventArgs e)
        {
            CsvListColumnsGrid.Clear();
            _elementInfoHelper.ClearPreviewData();
        }

        /// <summary>
        /// Validates the resource, copies the form into the working element and loads a preview in
        /// the background; any error clears the preview.
        /// </summary>
        private async void LoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ResourceSelector.Validate(out var error))
                {
                    _elementInfoHelper.ClearPreviewData();
                    MessageBoxHelper.ShowError(this, error);
                    return;
                }

                FormToElement();

                if (DelimiterTextBox.Text.Equals(@"\t", StringComparison.InvariantCulture))
                {
                    _innerElement.Delimiter = '\t';
                }
                else if (DelimiterTextBox.Text.Length > 0)
                {
                    _innerElement.Delimiter = DelimiterTextBox.Text[0];
                }

                // The helper reads the CSV using the delimiter, skip count and other settings just
                // copied into the working element.
                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditCsvDataDialog_LoadingCSVData_"),
                     async cancellationToken =>
                     {
                         await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                     }).ConfigureAwait(true);
                // After the preview loads, the element is validated. Any errors are listed in one
                // message and the preview is cleared, which also blocks OK.
                result.Handle(() =>
                {
                    var validationResultCollection = new ValidationResultCollection();
                    _innerElement.Validate(validationResultCollection);
                    if (validationResultCollection.Errors.Count > 0)
                    {
                        var stringBuilder = new StringBuilder();

                        stringBuilder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        stringBuilder.AppendLine();

                        foreach (var validationResult in validationResultCollection.Errors)
                        {
                            stringBuilder.AppendLine(validationResult.Message);
                        }

                        MessageBoxHelper.ShowError(this, stringBuilder.ToString());

                        _elementInfoHelper.ClearPreviewData();
                    }

                }, true, true, true);
            }
            catch (Exception ex)
            {
                _elementInfoHelper.ClearPreviewData();
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Checks run in this order: name, preview data, name uniqueness, then connection sharing;
        /// any failure returns and leaves the dialog open.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanName))
                {
                    // A trimmed name shorter than two characters gets the length message; other
                    // invalid names get the allowed-characters message.
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2
                                        ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                                        : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                // The cleaned name is written back first, so FormToElement stores it rather than
                // the typed text.
                NameTextBox.Text = cleanName;
                FormToElement();

                if (_elementInfoHelper.LastPreviewData == null || !_elementInfoHelper.LastPreviewData.HasData())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                var data = ObdenixProject.Package.Data;
                // Only new elements are checked for name clashes, because the name box is disabled
                // while editing.
                if (!Editing && data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    return;
                }

                if (!UpdateConnection(_innerElement, _innerConnection))
                {
                    return;
                }

                // The possibly renamed or detached connection is attached to both the resource and
                // the element.
                if (_innerElement.Resource is ConnectionResourceInfo resource)
                {
                    resource.Connection = _innerConnection;
                    _innerElement.Connection = _innerConnection;
                }
                
                if (!Editing)
                {
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                // The original instance is updated field by field so that existing references to
                // it see the changes. Columns and Items are cleared and refilled rather than
                // reassigned, so their collection objects stay the same.
                Element.Name = _innerElement.Name;
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.FirstRowContainsColumns = _innerElement.FirstRowContainsColumns;
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.Delimiter = _innerElement.Delimiter;
                Element.RowSkipCount = _innerElement.RowSkipCount;
                Element.MaxItems = _innerElement.MaxItems;
                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);
                Element.Value = _innerElement.Value;
                Element.Resource = _innerElement.Resource;
                Element.Connection = _innerElement.Connection;
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Errors while disposing the helper are only logged, so closing the dialog always
                // completes.
                _elementInfoHelper.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Pushes the current working connection into the resource selector and reloads it there.
        /// </summary>
        public void LoadConnection()
        {
            ResourceSelector.InnerConnection = _innerConnection;
            ResourceSelector.LoadConnection();
        }

        /// <summary>
        /// Returns false only when the user cancels; the connection may be renamed, or its Id
        /// cleared, before OK continues.
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            if(innerConnection == null)
            {
                return true;
            }

            var allReferences = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            var oldConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];

            // The user is asked only when the stored connection differs from the edited one and is
            // also used by other data sources. For example, references {Sales, Stock} always ask.
            // References {Sales} ask only if this element is not named Sales.
            if (oldConnection != null && !oldConnection.Equals(innerConnection)
                && ((!allReferences.Contains(listElement.Name) && allReferences.Count > 0) || allReferences.Count > 1))
            {
                var refInfoString = "";
                foreach (var reference in allReferences)
                {
                    refInfoString += "\r\n" + reference;
                }

                var user_result = MessageBoxHelper.Select(this, $"{ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_")}{ refInfoString}",
                    new Dictionary<string, int>() 
                    {
                    {
                        ResourcesHelper.GetValue("_General_UpdateAll"), 1
                    },
                    {
                        ResourcesHelper.GetValue("_General_CreateNew"), 2
                    },
                    {
                        ResourcesHelper.GetValue("_General_Cancel"), 0
                    },
                    });
                // 0 means Cancel, 1 keeps the shared connection and updates every data source
                // using it, and 2 detaches a copy under a name derived from the element.
                if (user_result <= 0)
                {
                    return false;
                }
                else if (user_result == 2)
                {
                    innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                    // With the Id cleared, the connection is no longer tied to the existing shared
                    // entry.
                    innerConnection.Id = null;
                }
            }
            else
            {
                // The field is used here, but OK passes that same field as the argument, so a new,
                // unchanged or unshared connection is simply renamed after the element.
                _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
            }

            return true;
        }

        /// <summary>
        /// Throws MessageException when skip rows is not an integer. If the selector yields no
        /// resource, it returns before any other field is copied.
        /// </summary>
        private void FormToElement()
        {
            if (!int.TryParse(SkipRowsTextBox.Text, out var o))
            {
                throw new MessageException(ResourcesHelper.GetValue("EditCSVDataDialog_YouNeedToDefineAValidValueAsSkipRowsForTheCSVListDataT"));
            }

            var resource = ResourceSelector.FormToResource();
            if (resource == null)
            {
                return;
            }
            _innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;
            _innerElement.Name = NameTextBox.Text;
            _innerElement.Resource = resource;
            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
            // An indeterminate checkbox counts as true.
            _innerElement.FirstRowContainsColumns = FirstRowContainsColumnsCheckBox.IsChecked.GetValueOrDefault(true);

            _innerElement.RowSkipCount = o;

            // The literal \t becomes a tab, otherwise the first character is used, so ";;" gives
            // ';'. An empty box keeps the previous delimiter.
            if (DelimiterTextBox.Text.Equals(@"\t", StringComparison.InvariantCulture))
            {
                _innerElement.Delimiter = '\t';
            }
            else if (DelimiterTextBox.Text.Length > 0)
            {
                _innerElement.Delimiter = DelimiterTextBox.Text[0];
            }
        }

        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            // The link is opened externally, and marking the event handled stops the window from
            // navigating to it itself.
            e.Handled = true;
        }
    }
}
