/*
 * Lets the user create or edit a Google spreadsheet data source. All edits go to a cloned element
 * (_innerElement) and a cloned connection (_innerConnection), so cancelling leaves the real
 * element unchanged. OnLoaded sets up these copies and, when editing, fills the form and calls
 * LoadConnection, which runs Authorize. The user then authorizes, picks a file
 * (GetDocumentButtonClick, then LoadWorksheetsAsync) and loads a preview (LoadDataButton_Click,
 * through FormToElement(true)). OK calls FormToElement(false), settles how the shared connection
 * is named or split, and then writes back. Several handlers share _authToken, the two working
 * copies and the _internalChange flag.
 */
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;

namespace Obdenix.Designer
{
    public partial class EditGoogleSpreadsheetDataDialog : ISharedConnectionDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. Authorize sets it after
        /// testing tokens, and GetDocumentButtonClick refuses to open the file picker while it is
        /// false.
        /// </summary>
        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set
            {
                if (_isAuthorized != value)
                {
                    _isAuthorized = value;
                    this.OnPropertyChanged("IsAuthorized");
                }
            }
        }
        /// <summary>
        /// When the value changes, the worksheet list is cleared because it belonged to the
        /// previous file, but the typed worksheet text is put back. This keeps the chosen name for
        /// LoadWorksheetsAsync to match against. Setting an equal value leaves the combo untouched.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    this.OnPropertyChanged("DisplayName");
                    string selectedSheet = WorksheetCombo.Text;
                    this.WorksheetCombo.Items.Clear();
                    this.WorksheetCombo.Text = selectedSheet;
                }
            }
        }
        /// <summary>
        /// The setter casts, so assigning a ConnectionInfo that is not a
        /// GoogleSpreadsheetConnectionInfo throws InvalidCastException. OnLoaded always reassigns
        /// the field, so a value set before the dialog loads is replaced.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get
            {
                return _innerConnection;
            }
            set
            {
                _innerConnection = (GoogleSpreadsheetConnectionInfo)value;
            }
        }

        /// <summary>
        /// True only when the element constructor was used. It decides whether OK copies values
        /// into the existing Element or publishes _innerElement as a new Element.
        /// </summary>
        internal bool Editing { get; }
        internal Obdenix.Designer.DataModels.GoogleSpreadsheetElementInfo Element { get; private set; }

        /// <summary>
        /// Working copy that all form changes go to: a clone of Element when editing, or a new
        /// instance created in OnLoaded when creating.
        /// </summary>
        DataModels.GoogleSpreadsheetElementInfo _innerElement;
        GoogleSpreadsheetElementInfoHelper _elementInfoHelper;
        private GoogleHelper _helper;
        /// <summary>
        /// Refresh token in use. It comes from the connection in LoadConnection, or from the cloud
        /// session after the OAuth dialog or a fallback in Authorize. FormToElement writes it back
        /// into the connection.
        /// </summary>
        private string _authToken;
        /// <summary>
        /// While true, WorksheetCombo_SelectionChanged keeps the column grid. This stops the grid
        /// being cleared when LoadWorksheetsAsync fills the combo after a file pick.
        /// </summary>
        private bool _internalChange;

        private const string AuthorizedText = "Authorized";
        private const string NotAuthorizedText = "Not authorized";

        private bool _isAuthorized;
        private string _displayName;
        private GoogleSpreadsheetConnectionInfo _innerConnection;

        #region constructors

        /// <summary>
        /// Used for creating a new element. The reload indicator and its separator are hidden when
        /// the package type is Data.
        /// </summary>
        internal EditGoogleSpreadsheetDataDialog()
        {
            this.InitializeComponent();
            if (ObdenixProject.Package.Type == DataModels.PackageInfoTypes.Data)
            {
                this.ReloadIndicator.Visibility = Visibility.Collapsed;
                this.ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Editing path: rejects a null element, switches the title to the edit text and clones the
        /// element so the form works on a copy.
        /// </summary>
        internal EditGoogleSpreadsheetDataDialog(DataModels.GoogleSpreadsheetElementInfo element)
            : this()
        {
            if (element == null) throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditGoogleSpreadsheetDataDialog_EditGoogleSheetData");

            this.Editing = true;
            this.Element = element;

            this._innerElement = (DataModels.GoogleSpreadsheetElementInfo)this.Element.Clone();
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region UI events

        /// <summary>
        /// Runs inside TryRun. Builds the working copies and the info helper, then either fills the
        /// form from Element or prepares a blank form.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this._innerElement == null) this._innerElement = new DataModels.GoogleSpreadsheetElementInfo();

                // Clones the element's connection, or creates a new one, so edits never touch the
                // package connection before OK decides how to apply them.
                this._innerConnection = this._innerElement?.Connection?.Clone() as GoogleSpreadsheetConnectionInfo ?? new GoogleSpreadsheetConnectionInfo();
                if (this._elementInfoHelper == null) this._elementInfoHelper = new GoogleSpreadsheetElementInfoHelper(this._innerElement);

                this.ListColumnsGrid.InfoHelper = this._elementInfoHelper;
                // Subscribing here lets the OK button follow the preview state: it is enabled only
                // once preview data exists.
                this._elementInfoHelper.PropertyChanged += _elementInfoHelper_PropertyChanged;
                this.ReloadIndicator.SetElement(this._innerElement);

                if (this.Editing)
                {
                    this.NameTextBox.Text = this.Element.Name;
                    this.NameTextBox.IsEnabled = false;
                    // An element with a range gets unlimited rows. Otherwise MaxItems is parsed,
                    // and unparsable text falls back to 5. For example, Range "" with MaxItems
                    // "20" gives 20, and Range "A1:C3" gives unlimited.
                    if (!string.IsNullOrEmpty(this.Element.Range))
                    {
                        this.MaxRowsTextBox.IsUnlimited = true;
                    }
                    else if (int.TryParse(this.Element.MaxItems, out int maxItemsCount))
                    {
                        this.MaxRowsTextBox.MaxRows = maxItemsCount;
                    }
                    else if (string.IsNullOrEmpty(this.Element.Range))
                    {
                        this.MaxRowsTextBox.MaxRows = 5;
                    }

                    // LoadConnection sets DisplayName, which clears the worksheet items. The combo
                    // must therefore be filled after this call, or the stored sheet name would be
                    // lost.
                    this.LoadConnection();
                    this.WorksheetCombo.Items.Clear();
                    // Only the stored worksheet name is offered here; the full list appears only
                    // after LoadWorksheetsAsync runs.
                    this.WorksheetCombo.Items.Add(Element.WorkSheetName);
                    this.WorksheetCombo.SelectedIndex = 0;
                    this.ColumnNamesInFirstRowCheckBox.IsChecked = this._innerElement.ColumnNamesInFirstRow;
                    this.SwitchRowsColsCheckBox.IsChecked = this._innerElement.SwitchRowCol;
                    this.SelectAllCheckBox.IsChecked = string.IsNullOrEmpty(_innerElement.Range);
                    this.RangeTextBox.IsEnabled = !this.SelectAllCheckBox.IsChecked.Value;
                    this.MaxRowsTextBox.IsEnabled = this.SelectAllCheckBox.IsChecked.Value;
                    this.RangeTextBox.Text = this._innerElement.Range;
                    this._elementInfoHelper.InitDataTable();
                }
                else
                {
                    // Runs for a new element only. _authToken is still empty here, so Authorize
                    // takes its not-authorized branch and blanks DisplayName.
                    this._innerElement.UseUnicodeColumNames = true; // Google Spreadsheet does not like dashes or numbers in the first letter, but it does like special characters
                    this.NameTextBox.Focus();
                    this.Authorize();
                }
            });
        }

        /// <summary>
        /// Re-evaluates the OK button on the dispatcher each time the helper reports a change. A
        /// missing preview, or one without data, disables OK.
        /// </summary>
        private void _elementInfoHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                this.OkButton.IsEnabled = this._elementInfoHelper.LastPreviewData != null && this._elementInfoHelper.LastPreviewData.HasData();
            });
        }

        /// <summary>
        /// Validation happens in stages (name, duplicate name, form contents), and each failure
        /// returns before anything is written back.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // On success the cleaned name replaces the typed one. On failure the message
                // depends on the trimmed length: fewer than 2 characters gives the too-short text,
                // otherwise the invalid-characters text.
                if (ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out string cleanedName))
                {
                    NameTextBox.Text = cleanedName;
                }
                else
                {
                    MessageBoxHelper.Show(this, (NameTextBox.Text.Trim().Length < 2) ? (string)ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : (string)ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }
                var data = ObdenixProject.Package.Data;
                // The duplicate check applies only when creating, because in edit mode the name
                // box is disabled.
                if (!this.Editing && data.Elements[this.NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                    return;
                }

                // With loadColumns false, FormToElement refuses when no columns exist, so a
                // preview must have been loaded first.
                if (!this.FormToElement(false)) return;

                // The prompt appears only when the package already holds a connection with this Id
                // that differs from the edited copy. It then asks if other data sources use it:
                // either the references exclude this element and are non-empty, or there is more
                // than one. For example, references {A} with element B prompts, {B} alone just
                // renames, and {A,B} prompts.
                var dataSources = ConnectionManagerHelper.GetDatasourceReferences(_innerConnection.Id);
                if (MainWindow.Current?.ViewModel?.Package?.Connections?[this._innerConnection.Id] is ConnectionInfo conn && !conn.Equals(_innerConnection))
                {
                    if ((dataSources.Contains(this._innerElement.Name) == false) && (dataSources.Count > 0) || (dataSources.Count > 1))
                    {
                        string datasources = "";
                        foreach (string datasource in dataSources)
                            datasources += "\r\n" + datasource;

                        var select = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + datasources,
                            new Dictionary<string,int>() { {ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, { ResourcesHelper.GetValue("_General_Cancel"), 0}});

                        // Cancel (0) or any non-positive result aborts with nothing written.
                        // Choice 1 keeps the connection's current Id and name.
                        if (select <= 0) return;
                        
                        if (select == 2)
                        {
                            //Create New Connection
                            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                            // "Create new" gives the copy a name derived from the element and
                            // clears its Id, so it no longer carries the shared connection's Id.
                            _innerConnection.Id = null;
                        }
                    }
                    else
                    {
                        _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                    }
                  
                }
                else
                {
                    // When no differing connection with this Id exists, the connection is simply
                    // named after the element.
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                }
                //update
                if (this.Editing)
                {
                    this.Element.Connection = this._innerConnection;
                    this.Element.Name = this._innerElement.Name;
                    this.Element.WorkSheetName = this._innerElement.WorkSheetName;
                    this.Element.ReloadInterval = this._innerElement.ReloadInterval;
                    this.Element.ReloadState = this._innerElement.ReloadState;
                    this.Element.IsEnabled = this._innerElement.IsEnabled;
                    this.Element.ColumnNamesInFirstRow = this._innerElement.ColumnNamesInFirstRow;
                    this.Element.SwitchRowCol = this._innerElement.SwitchRowCol;
                    this.Element.Range = this._innerElement.Range;
                    this.Element.MaxItems = this._innerElement.MaxItems;
                    this.Element.Columns.Clear();
                    this.Element.Columns.AddRange(this._innerElement.Columns);
                    this.Element.Items.Clear();
                    this.Element.Items.AddRange(this._innerElement.Items);
                    this.Element.UpdateWithNewItemsListForControlBinding();
                    this.DialogResult = true;

                }
                else
                {
                    // Create mode attaches the connection to the working copy and exposes that
                    // copy as Element for the caller.
                    this._innerElement.Connection = this._innerConnection;
                    this.Element = this._innerElement;
                    this.DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Copies the form into the working element and connection. The Load button passes true
        /// because loading is what fetches columns; OK passes false and needs at least one column.
        /// Range and MaxItems exclude each other: a range sets MaxItems to "-1", while "select all"
        /// clears the range and stores the row count, for example 5 becomes "5".
        /// </summary>
        private bool FormToElement(bool loadColumns)
        {
            if (!loadColumns && _innerElement.Columns.Count == 0)
            {
                MessageBoxHelper.Show(this, (string)ResourcesHelper.GetValue("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_"));
                return false;
            }
            this._innerElement.Name = this.NameTextBox.Text;
            this._innerElement.WorkSheetName = this.WorksheetCombo.Text;

            this._innerElement.ColumnNamesInFirstRow = this.ColumnNamesInFirstRowCheckBox.IsChecked.Value;
            this._innerElement.SwitchRowCol = this.SwitchRowsColsCheckBox.IsChecked.Value;

            if (!this.SelectAllCheckBox.IsChecked.Value)
            {
                this._innerElement.Range = this.RangeTextBox.Text;
                this._innerElement.MaxItems = "-1";
            }
            else
            {
                this._innerElement.Range = string.Empty;
                this._innerElement.MaxItems = this.MaxRowsTextBox.MaxRows.ToString();
            }
            this._innerConnection.RefreshToken = this._authToken;
            return true;
        }

        /// <summary>
        /// After the OAuth dialog, a non-empty session token replaces the current one; otherwise
        /// the previous token stays. Columns are cleared, so OK stays blocked until a new preview
        /// is loaded.
        /// </summary>
        private void GetAuthorisationCodeButtonClick(object sender, RoutedEventArgs e)
        {
            var dlg = new GoogleOAuthDialog
            {
                Owner = this
            };

            dlg.ShowDialog();

            if (!String.IsNullOrEmpty(DataModels.CloudSession.Instance.GoogleDriveToken))
            {
                this._authToken = DataModels.CloudSession.Instance.GoogleDriveToken;
            }

            this._innerElement.Columns.Clear();
            Authorize();
        }

        /// <summary>
        /// Needs an authorized state. A confirmed pick stores the file id and display name, which
        /// also clears the worksheet list. _internalChange stays true until the worksheet load
        /// finishes, and the continuation resets it on the UI context whatever the outcome.
        /// </summary>
        private void GetDocumentButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.IsAuthorized)
                {
                    MessageBoxHelper.ShowError(this, (string)ResourcesHelper.GetValue("_General_PleaseAuthorizeFirst"));
                    return;
                }

                var dlg = new SelectFileDialog(this._authToken, FileSourceType.GoogleSpreadsheet, null)
                {
                    Owner = this
                };
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    this.DisplayName = dlg.DisplayName;
                    this._innerConnection.FileIdentifier = dlg.FileIdentifier;
                    this._innerConnection.DisplayName = dlg.DisplayName;
                    this._internalChange = true;
                    this.LoadWorksheetsAsync().ContinueWith(t => this._internalChange = false, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Needs a path and both a file id and a token. Fills the combo with each sheet title from
        /// the response. It keeps the current worksheet text if it matches a title, otherwise it
        /// selects the first sheet. Afterwards the column grid is cleared.
        /// </summary>
        private async Task LoadWorksheetsAsync()
        {
            if (string.IsNullOrEmpty(this.PathTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, (string)ResourcesHelper.GetValue("_General_PleaseSelectAFileFirst_"));
                return;
            }

            if (string.IsNullOrWhiteSpace(this._innerConnection.FileIdentifier) || string.IsNullOrWhiteSpace(this._authToken) )
            {
                MessageBoxHelper.ShowError(this, (string)ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_PleaseAuthorizeAndSelectAFile_"));
                return;
            }

            var result = await TaskRunner.RunOnCurrentThreadAsync(
                    this,
                    (string)ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_"),
                    async (cancellationToken) =>
                    {
                        dynamic r = await this._helper.GetAllSheets(this._authToken, this._innerConnection.FileIdentifier, cancellationToken);
                        var sheetFound = false;
                        this.WorksheetCombo.Items.Clear();
                        foreach (dynamic sheet in r.sheets)
                        {
                            string value = sheet.properties.title;
                            this.WorksheetCombo.Items.Add(value);
                            if (value.Equals(WorksheetCombo.Text)) sheetFound = true;
                        }

                        if (!sheetFound)
                        {
                            this.WorksheetCombo.Text = r.sheets[0].properties.title;
                        }
                        this.ListColumnsGrid.Clear();
                    }).ConfigureAwait(true);

            result.Handle();
        }

        /// <summary>
        /// Creates a new GoogleHelper each time and tests the current token. If that fails and the
        /// session holds a different token, it tests that one and adopts it on success. Without any
        /// token it reports not authorized and blanks DisplayName. Because the method is async
        /// void, the UI updates below run only after the awaited tests complete.
        /// </summary>
        async void Authorize()
        {
            this._helper = new GoogleHelper();

            if (!string.IsNullOrEmpty(this._authToken))
            {
                this._authToken = !string.IsNullOrEmpty(this._authToken) ? this._authToken : DataModels.CloudSession.Instance.GetToken(FileSourceType.GoogleSpreadsheet);

                bool result = await this._helper.TestConnectionAsync(this._authToken);
                this.IsAuthorized = result;
                if (!this.IsAuthorized && (this._authToken != DataModels.CloudSession.Instance.GetToken(FileSourceType.GoogleSpreadsheet)))
                {
                    result = await this._helper.TestConnectionAsync(DataModels.CloudSession.Instance.GetToken(FileSourceType.GoogleSpreadsheet));
                    this.IsAuthorized = result;
                    if (this.IsAuthorized)
                    {
                        this._authToken = DataModels.CloudSession.Instance.GetToken(FileSourceType.GoogleSpreadsheet);
                    }
                }
            }
            else
            {
                this.IsAuthorized = false;
                this.DisplayName = string.Empty;
            }

            this.AuthorisationStateTextBox.Text = this.IsAuthorized ? AuthorizedText : NotAuthorizedText;
            this.AuthorisationStateTextBox.IsReadOnly = true;

            this.GetAuthorisationCodeButton.IsEnabled = true;
            this.GetDocumentButton.IsEnabled = true;

            this.AuthorisationStateLabel.Text = ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_AuthorizationStatus");
            this.PathTextBox.IsEnabled = false;


        }

        /// <summary>
        /// Changing the source type re-runs authorization with the current token.
        /// </summary>
        private void SourceTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Authorize();
        }

        /// <summary>
        /// Needs a file and a worksheet. FormToElement(true) skips the column check, then the
        /// preview runs under TaskRunner with a progress text. Errors from the run are joined by a
        /// separator line, and each ArgumentOutOfRangeException is prefixed with a range hint.
        /// </summary>
        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.PathTextBox.Text))
                {
                    MessageBoxHelper.ShowError(this, (string)ResourcesHelper.GetValue("_General_PleaseSelectAFileFirst_"));
                    return;
                }

                if (StringExtensions.IsNullOrWhiteSpace(this.WorksheetCombo.Text))
                {
                    MessageBoxHelper.ShowError(this, (string)ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_NoWorksheetSelected"));
                    return;
                }

                if (!this.FormToElement(true)) return;


                var result = await TaskRunner.RunOnCurrentThreadAsync(
                    this,
                    (string)ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_LoadingColumns_"),
                    async (cancellationToken) =>
                    {
                        await this._elementInfoHelper
                              .GetPreviewDataAsync(this._innerConnection, cancellationToken)
                              .ConfigureAwait(true);
                    }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    if (result.Errors != null && result.Errors.Count != 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (Exception error in result.Errors)
                        {
                            if (sb.Length > 0)
                                sb.Append("\n__________________\n");

                            if (error is ArgumentOutOfRangeException)
                                sb.Append(ResourcesHelper.GetValue("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", "\n\n"));

                            sb.Append(error);
                        }
                        MessageBoxHelper.ShowError(this, sb.ToString());
                    }
                    else
                    {
                        result.Handle(); //we ignore all the other errors from above (as this provides better user feedback), but still throw all errors caught within this instance

                        // With no run errors, the element's own validation messages are collected
                        // and shown together under one heading.
                        ValidationResultCollection results = new ValidationResultCollection();
                        _innerElement.Validate(results);
                        if (results.Errors.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder();

                            sb.AppendLine(ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_"));
                            sb.AppendLine();
                            foreach (ValidationResult validationResult in results.Errors)
                            {
                                sb.AppendLine(validationResult.Message);
                            }

                            MessageBoxHelper.ShowError(this, sb.ToString());
                        }
                    }
                });
            }
            catch (ArgumentOutOfRangeException rangeEx)
            {
                 MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", "\n") + rangeEx);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Keeps the range box and the row limit exclusive: only one is editable at a time,
        /// matching the branch FormToElement takes.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.RangeTextBox.IsEnabled = !this.SelectAllCheckBox.IsChecked.Value;
            this.MaxRowsTextBox.IsEnabled = this.SelectAllCheckBox.IsChecked.Value;
        }
        #endregion
        #region other methods

        /// <summary>
        /// Takes the token and display name from the working connection and then authorizes. It
        /// must run after _innerConnection has been assigned in OnLoaded.
        /// </summary>
        public void LoadConnection()
        {
            this._authToken = this._innerConnection.RefreshToken;
            this.DisplayName = this._innerConnection.DisplayName;
            this.Authorize();
        }

        /// <summary>
        /// A sheet change made by the user clears the columns, so OK is blocked until that sheet is
        /// previewed. Programmatic fills during LoadWorksheetsAsync are skipped.
        /// </summary>
        private void WorksheetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._internalChange) return;

            this.ListColumnsGrid.Clear();
        }

        /// <summary>
        /// Opens the link's absolute URI through ProcessHelper and marks the event handled, so WPF
        /// does not navigate the dialog itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }


        #endregion
    }
}
