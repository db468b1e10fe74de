/*
 * Creates or edits a Google spreadsheet data source in a WPF dialog. The user authorizes Google
 * Drive, picks a spreadsheet and a worksheet, chooses either a cell range or a row limit, and
 * loads preview columns. All edits go to a cloned element and a cloned connection; OK either hands
 * the new element back or copies the clone's fields onto the original. Worksheet loading and
 * preview run through TaskRunner on the UI thread. The _internalChange flag stops the column grid
 * from being cleared while the code itself repopulates the worksheet combo.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

#nullable disable

namespace Obdenix.Designer
{
    public partial class EditGoogleSpreadsheet2DataDialog : ObdenixWindow, INotifyPropertyChanged, ISharedConnectionDialog
    {
        #region member variables

        /// <summary>
        /// Working copy the dialog edits. In edit mode it is a clone of Element, so Cancel leaves
        /// the original untouched. In create mode OnLoaded builds it, and OK returns it as Element.
        /// </summary>
        private GoogleSpreadsheet2ElementInfo _innerElement;
        /// <summary>
        /// Built over _innerElement in OnLoaded. It feeds preview data to ListColumnsGrid, and its
        /// PropertyChanged decides whether OK is enabled.
        /// </summary>
        private Helpers.ElementInfoHelpers.GoogleSpreadsheet2ElementInfoHelper _elementInfoHelper;
        private GoogleHelper _helper;
        /// <summary>
        /// True while code fills the form or the worksheet list, so WorksheetCombo_SelectionChanged
        /// keeps the column grid. OnLoaded resets it, and so do both exits of LoadWorksheetsAsync.
        /// </summary>
        private bool _internalChange;
        private string _displayName;

        /// <summary>
        /// Resolved once per dialog; UpdateGoogleDriveAuthorizationText swaps these two captions on
        /// the authorize button.
        /// </summary>
        private readonly string _authorizedText = ResourcesHelper.GetValue("_General_EditAuthorization");
        private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_NotAuthorized");

        #endregion

        #region properties

        /// <summary>
        /// Name of the chosen spreadsheet as shown in the form; setting a new value raises
        /// PropertyChanged for bindings.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // A different spreadsheet makes the old worksheet list meaningless, so only a real
                // change clears it.
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                    // The text is saved and restored around Clear so the current worksheet name
                    // survives. LoadWorksheetsAsync keeps that name if the new spreadsheet has a
                    // sheet with the same title.
                    var p = WorksheetCombo.Text;
                    WorksheetCombo.Items.Clear();
                    WorksheetCombo.Text = p;
                };
            }
        }



        /// <summary>
        /// Connection copy edited by the dialog: cloned in OnLoaded, possibly replaced by the
        /// picker, and assigned to the element on OK.
        /// </summary>
        private ConnectionManager.GoogleDriveConnectionInfo _innerConnection = null;

        /// <summary>
        /// The setter casts, so a ConnectionInfo of another subtype throws InvalidCastException,
        /// while null is accepted.
        /// </summary>
        public ConnectionManager.ConnectionInfo InnerConnection
        {
            get { return _innerConnection; }
            set
            {
                _innerConnection = (ConnectionManager.GoogleDriveConnectionInfo)value;
            }
        }

        /// <summary>
        /// Set only by the element constructor; it switches OnLoaded and OK between edit and create
        /// behaviour.
        /// </summary>
        internal bool Editing { get; }
        /// <summary>
        /// In edit mode this is the caller's element, updated in place on OK. In create mode it
        /// stays null until OK sets it to _innerElement.
        /// </summary>
        internal GoogleSpreadsheet2ElementInfo Element { get; private set; }

        #endregion

        #region .CTORs

        internal EditGoogleSpreadsheet2DataDialog()
        {
            InitializeComponent();


            // Data packages hide the reload indicator and its separator.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Edit constructor: it switches the title to the edit text and keeps the caller's element
        /// for the final copy-back.
        /// </summary>
        internal EditGoogleSpreadsheet2DataDialog(GoogleSpreadsheet2ElementInfo element)
            : this()
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }
            Localization.LocalizationManager.SetResourceValue(
                Localization.LocalizationManager.Property(this, Window.TitleProperty),
                "EditGoogleSpreadsheetDataDialog_EditGoogleSheetData");
            Editing = true;

            Element = element;
            // Cloned so form changes stay off the caller's element until OK.
            _innerElement = (GoogleSpreadsheet2ElementInfo)Element.Clone();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Wires the working state and fills the form; TryRun wraps the whole setup.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Only the zero-argument constructor leaves this null, i.e. create mode.
                if (_innerElement == null) _innerElement = new GoogleSpreadsheet2ElementInfo();

                // The connection is cloned so authorization and picker changes don't touch the
                // stored connection before OK. A missing connection, or one of another type (as
                // yields null), becomes an empty Google Drive connection.
                _innerConnection = (_innerElement?.Connection?.Clone() as ConnectionManager.GoogleDriveConnectionInfo) ?? new ConnectionManager.GoogleDriveConnectionInfo();

                _helper = new Helpers.GoogleHelper();


                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new Helpers.ElementInfoHelpers.GoogleSpreadsheet2ElementInfoHelper(_innerElement);
                }

                ListColumnsGrid.InfoHelper = _elementInfoHelper;
                _elementInfoHelper.PropertyChanged += _elementInfoHelper_PropertyChanged;

                ReloadIndicator.SetElement(_innerElement);

                // Guards the combo updates below from clearing the column grid.
                _internalChange = true;

                if (Editing)
                {
                    NameTextBox.Text = Element.Name;
                    NameTextBox.IsEnabled = false;

                    // Row limit: a stored range means unlimited; otherwise a numeric MaxItems is
                    // used; otherwise 5. Example: Range "" with MaxItems "20" gives 20; Range ""
                    // with MaxItems "abc" gives 5.
                    if (!string.IsNullOrEmpty(Element.Range))
                    {
                        MaxRowsTextBox.IsUnlimited = true;
                    }
                    else if (int.TryParse(Element.MaxItems, out var maxItems))
                    {
                        MaxRowsTextBox.MaxRows = maxItems;
                    }
                    else if (string.IsNullOrEmpty(Element.Range))
                    {
                        MaxRowsTextBox.MaxRows = 5;
                    }

                    LoadConnection();

                    // Only the stored worksheet name is offered; the full list is loaded after a
                    // spreadsheet is picked.
                    WorksheetCombo.Items.Clear();
                    WorksheetCombo.Items.Add(Element.WorkSheetName);
                    WorksheetCombo.SelectedIndex = 0;
                    ColumnNamesInFirstRowCheckBox.IsChecked = _innerElement.ColumnNamesInFirstRow;
                    SwitchRowsColsCheckBox.IsChecked = _innerElement.SwitchRowCol;
                    // Select-all means no range. Range box and row limit are enabled oppositely,
                    // matching SelectAllCheckBox_Click.
                    SelectAllCheckBox.IsChecked = string.IsNullOrEmpty(_innerElement.Range);
                    RangeTextBox.IsEnabled = !SelectAllCheckBox.IsChecked.Value;
                    MaxRowsTextBox.IsEnabled = SelectAllCheckBox.IsChecked.Value;
                    RangeTextBox.Text = _innerElement.Range;

                    _elementInfoHelper.InitDataTable();
                }
                else
                {
                    // Only new elements get UseUnicodeColumNames set; edited elements keep their
                    // stored value.
                    _innerElement.UseUnicodeColumNames = true;

                    // A new element that already names a spreadsheet has its worksheets loaded at
                    // once, without awaiting.
                    if (!string.IsNullOrEmpty(_innerElement.SpreadsheetDisplayName))
                    {
                        DisplayName = _innerElement.SpreadsheetDisplayName;

                        _ = LoadWorksheetsAsync();
                    }

                    NameTextBox.Focus();
                }

                _internalChange = false;

                // Async and not awaited; the caption updates once the connection test finishes.
                UpdateGoogleDriveAuthorizationText();
            }
            );
        }

        /// <summary>
        /// Marshalled to the dispatcher so the button is touched on the UI thread whatever thread
        /// raised the event. OK stays enabled only while the latest preview holds data.
        /// </summary>
        private void _elementInfoHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                OkButton.IsEnabled = _elementInfoHelper.LastPreviewData != null && _elementInfoHelper.LastPreviewData.HasData();
            });
        }

        /// <summary>
        /// Validates the name, checks uniqueness, settles shared-connection use, then returns or
        /// copies back the element.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // On success the cleaned name replaces the typed one. The failure message
                // separates names under two trimmed characters from names with invalid characters.
                if (Helpers.ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var fixedName))
                {
                    NameTextBox.Text = fixedName;
                }
                else
                {
                    Helpers.MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2
                        ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                        : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                var dataInfo = ObdenixProject.Package.Data;
                // Duplicates are checked only when creating, since the name box is disabled in
                // edit mode.
                if (!Editing && dataInfo.Elements[NameTextBox.Text] != null)
                {
                    Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                    return;
                }

                // Passing false requires at least one defined column.
                if (!FormToElement(false)) return;

                // Names of data sources that reference this connection id.
                var additionalReferenceSources = Helpers.ConnectionManagerHelper.GetDatasourceReferences(_innerConnection.Id);

                var origConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[_innerConnection.Id] ?? null;

                // Asks only when the connection exists in the package and was changed. It prompts
                // if any other source uses it: the list is non-empty without this element, or has
                // more than one entry. Example: ["Sales","Stock"] for element "Sales" gives Count
                // 2, so it prompts; ["Sales"] alone only renames the connection.
                if (origConnection != null && !origConnection.Equals(_innerConnection))
                {
                    if ((!additionalReferenceSources.Contains((_innerElement.Name)) && additionalReferenceSources.Count > 0) ||
                        additionalReferenceSources.Count > 1)
                    {
                        var sourcesList = "";

                        foreach (var additionalReferenceSource in additionalReferenceSources)
                        {
                            // Each data source name goes on its own line of the message.
                            sourcesList += "\r\n" + additionalReferenceSource;
                        }
                        var update = ResourcesHelper.GetValue("_General_UpdateAll");
                        var createNew = ResourcesHelper.GetValue("_General_CreateNew");
                        var cancel = ResourcesHelper.GetValue("_General_Cancel");


                        var result = Helpers.MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") +
                                                                           sourcesList,
                            new Dictionary<string, int>()
                                {
                                {update, 1},
                                {createNew, 2},
                                {cancel, 0}
                                });

                        // Cancel maps to 0; a result at or below zero leaves the dialog open and
                        // unchanged.
                        if (result <= 0)
                        {
                            return;
                        }

                        // Update all (1) keeps the Id, so every referencing source sees the
                        // change.
                        if (result == 2)
                        {

                            _innerConnection.Name = Helpers.ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                            // With a null Id the connection no longer matches the package entry
                            // looked up above.
                            _innerConnection.Id = null;
                        }
                    }
                    else
                    {
                        // Without shared use, the connection name is simply derived from the
                        // element name.
                        _innerConnection.Name = Helpers.ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                    }
                }
                else
                {
                    _innerConnection.Name = Helpers.ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                // Create mode hands the working copy itself to the caller.
                if (!Editing)
                {
                    _innerElement.Connection = this._innerConnection;
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                // Edit mode copies the fields onto the original, so existing references to it stay
                // valid. Columns and Items are replaced wholesale.
                Element.Connection = _innerConnection;
                Element.Name = _innerElement.Name;
                Element.WorkSheetName = _innerElement.WorkSheetName;
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.ColumnNamesInFirstRow = _innerElement.ColumnNamesInFirstRow;
                Element.SwitchRowCol = _innerElement.SwitchRowCol;
                Element.Range = _innerElement.Range;
                Element.MaxItems = _innerElement.MaxItems;
                Element.FileIdentifier = _innerElement.FileIdentifier;
                Element.SpreadsheetDisplayName = _innerElement.SpreadsheetDisplayName;
                Element.ResourceId = _innerElement.ResourceId;

                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);

                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);

                Element.UpdateWithNewItemsListForControlBinding();
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Writes form values into _innerElement. Passing true, the preview path, skips the column
        /// check. Range mode stores MaxItems "-1"; select-all clears Range and stores the row
        /// limit, e.g. MaxRows 5 becomes "5". ResourceId is always cleared.
        /// </summary>
        private bool FormToElement(bool loadColumns)
        {
            if (!loadColumns && _innerElement.Columns.Count == 0)
            {
                Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_"));
                return false;
            }

            _innerElement.Name = NameTextBox.Text;
            _innerElement.WorkSheetName = WorksheetCombo.Text;
            _innerElement.ColumnNamesInFirstRow = ColumnNamesInFirstRowCheckBox.IsChecked.Value;
            _innerElement.SwitchRowCol = SwitchRowsColsCheckBox.IsChecked.Value;

            if (!SelectAllCheckBox.IsChecked.Value)
            {
                _innerElement.Range = RangeTextBox.Text;
                _innerElement.MaxItems = "-1";
            }
            else
            {
                _innerElement.Range = System.String.Empty;
                _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
            }

            _innerElement.ResourceId = string.Empty;
            return true;
        }

        #endregion

        /// <summary>
        /// Opens the Drive picker. Any failure is shown against the main window.
        /// </summary>
        private async void SelectSpreadsheetButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new Views.GoogleDriveAuthAndPickerDialog(_innerConnection, "spreadsheet")
                {
                    Owner = this
                };

                // When editing, the picker starts in the current file's folder; a failed lookup is
                // ignored and the picker opens at its default location.
                if (Editing && !string.IsNullOrEmpty(_innerElement.FileIdentifier))
                {
                    try
                    {
                        dialog.ParentFolderId = await Helpers.GoogleHelper.GetFileParentFolderIdAsync(
                            _innerConnection.Token,
                            _innerElement.FileIdentifier
                        );
                    }
                    catch { }
                }

                // A pick counts only if ShowDialog returns true and the picker was not cancelled.
                if (dialog.ShowDialog() == true)
                {
                    if (dialog.IsCancel)
                    {
                        return;
                    }

                    // The picker's connection, which may carry a fresh token, replaces ours.
                    _innerConnection = (ConnectionManager.GoogleDriveConnectionInfo)dialog.InnerConnection;
                    UpdateGoogleDriveAuthorizationText();

                    if (!string.IsNullOrEmpty(dialog.FileIdentifier))
                    {
                        _innerElement.FileIdentifier = dialog.FileIdentifier;
                        _innerElement.SpreadsheetDisplayName = dialog.DisplayName;
                        // This clears the worksheet list. The flag is raised before loading, and
                        // LoadWorksheetsAsync lowers it.
                        DisplayName = dialog.DisplayName;
                        _internalChange = true;
                        _ = LoadWorksheetsAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Fills the worksheet combo from the chosen spreadsheet's sheet titles.
        /// </summary>
        private async Task LoadWorksheetsAsync()
        {
            // This early exit resets the flag itself, because the finally below covers only the
            // try block.
            if (string.IsNullOrWhiteSpace(_innerElement.FileIdentifier))
            {
                _internalChange = false;
                Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFileFirst_"));
                return;
            }

            try
            {
                (await Core.TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_LoadingGoogleSheets_"), async (System.Threading.CancellationToken cancellationToken) =>
                {
                    var properties = await _helper.GetAllSheetsAsync(_innerConnection.Token, _innerElement.FileIdentifier, cancellationToken);

                    var foundCurrent = false;
                    WorksheetCombo.Items.Clear();
                    // Each title is added; if the current text matches none, the first sheet
                    // becomes the selection.
                    foreach (var sheet in properties.sheets)
                    {
                        var name = (string)sheet.properties.title;
                        WorksheetCombo.Items.Add(name);
                        if (name.Equals(WorksheetCombo.Text))
                        {
                            foundCurrent = true;
                        }
                    }

                    if (!foundCurrent)
                    {
                        WorksheetCombo.Text = (string)properties.sheets[0].properties.title;
                    }

                    // Columns from the previous selection no longer apply.
                    ListColumnsGrid.Clear();
                }).ConfigureAwait(true)).Handle();

            }
            finally
            {

                // Resets the flag after success, error or cancellation alike.
                _internalChange = false;
            }
        }

        /// <summary>
        /// Loads preview columns for the chosen file and worksheet, reporting runner errors and
        /// element validation issues.
        /// </summary>
        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_innerElement.FileIdentifier))
                {
                    Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFileFirst_"));
                    return;
                }

                if (WorksheetCombo.Text.IsNullOrWhiteSpace())
                {
                    Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_NoWorksheetSelected"));
                    return;
                }

                // True skips the column check, since the preview is what defines the columns.
                if (!FormToElement(true)) return;

                var result = await Core.TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_LoadingColumns_"), async (cancellationToken) =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(_innerConnection, cancellationToken).ConfigureAwait(true);
                }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    // Runner errors are joined with a separator line; range errors get a hint
                    // about range format first.
                    if (result.Errors != null && result.Errors.Count != 0)
                    {
                        var errorText = new StringBuilder();
                        foreach (Exception error in result.Errors)
                        {
                            if (errorText.Length > 0)
                            {
                                errorText.Append("\n__________________\n");
                            }

                            if (error is ArgumentOutOfRangeException)
                            {
                                errorText.Append(ResourcesHelper.GetValue("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", "\n\n"));
                            }

                            errorText.Append(error);
                        }

                        Helpers.MessageBoxHelper.ShowError(this, errorText.ToString());
                        return;
                    }

                    result.Handle();

                    var validationResults = new Core.ValidationResultCollection();
                    // Validation problems are reported but the loaded preview stays.
                    _innerElement.Validate(validationResults);

                    if (validationResults.Errors.Count > 0)
                    {
                        var issuesText = new StringBuilder();
                        issuesText.AppendLine(ResourcesHelper.GetValue("EditGoogleSpreadsheetDataDialog_TheFollowingIssuesAreDetected_"));
                        issuesText.AppendLine();
                        foreach (Core.ValidationResult validationResult in validationResults.Errors)
                        {
                            issuesText.AppendLine(validationResult.Message);
                        }

                        Helpers.MessageBoxHelper.ShowError(this, issuesText.ToString());
                    }
                });
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Covers range errors thrown outside the runner.
                Helpers.MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue("_General_PleaseCheckYourRange_AValidRangeCouldBeE_g_A1_C3_FormattedAs", "\n") + $"{ex}");
            }
            catch (Exception ex)
            {
                Helpers.MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Keeps range entry and row limit mutually exclusive.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            RangeTextBox.IsEnabled = !SelectAllCheckBox.IsChecked.Value;
            MaxRowsTextBox.IsEnabled = SelectAllCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Async void, so callers don't wait for the network test. A missing connection or token
        /// shows not authorized without testing.
        /// </summary>
        private async void UpdateGoogleDriveAuthorizationText()
        {
            // Taken once so a later reassignment of _innerConnection doesn't change which
            // connection is tested.
            var connection = _innerConnection;
            if (connection is not { Token: not null })
            {
                this.GoogleDriveAuthorize.Content = _notAuthorizedText;
                return;
            }

            var isOk = await Helpers.GoogleHelper.TestConnection(connection);
            this.GoogleDriveAuthorize.Content = (isOk ? _authorizedText : _notAuthorizedText);
        }

        /// <summary>
        /// Creates a connection if needed and replaces its token with a newly authenticated one.
        /// </summary>
        private async void OnGoogleDriveAuthorizeButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_innerConnection == null)
                {
                    _innerConnection = new ConnectionManager.GoogleDriveConnectionInfo();
                }

                _innerConnection.Token = await Helpers.GoogleHelper.AuthenticateAndGetTokenAsync();
                UpdateGoogleDriveAuthorizationText();
                
            }
            catch (Exception ex)
            {
                Helpers.MessageBoxHelper.ShowError(this, ex);
            }
        }


        /// <summary>
        /// Refreshes spreadsheet name and authorization caption from the working element. Setting
        /// DisplayName also clears the worksheet list.
        /// </summary>
        public void LoadConnection()
        {

            DisplayName = _innerElement.SpreadsheetDisplayName;

            UpdateGoogleDriveAuthorizationText();
        }

        private void WorksheetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes caused by the code itself keep the grid.
            if (_internalChange)
            {
                return;
            }

            ListColumnsGrid.Clear();
        }


    }
}
