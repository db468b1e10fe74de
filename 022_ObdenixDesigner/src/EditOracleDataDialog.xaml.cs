/*
 * Creates or edits an Oracle list data source in a dialog. The form fields are written into a
 * working element, _innerElement, and a working connection, _innerConnection, and are copied to
 * Element only in the OK handler. The constructor that takes an element sets Editing and takes
 * _innerElement from Element.Clone(). OnLoaded then builds the preview helper and fills the form.
 * FormToElement validates the form and writes it into the working objects; both loading preview
 * data and OK call it first. The connection is either host, port, SID, user and password, or a
 * custom string, chosen by tab, and OnClosed disposes the helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using Syncfusion.SfSkinManager;

namespace Obdenix.Designer
{
    /// <summary>
    /// The oracle data source dialog.
    /// </summary>
    public partial class EditOracleDataDialog : ISharedConnectionDialog
    {
        /// <summary>
        /// Working element the form writes into: the result of Clone() in edit mode, or created in
        /// OnLoaded when still null.
        /// </summary>
        private OracleListElementInfo _innerElement;
        /// <summary>
        /// Created once in OnLoaded around _innerElement; it backs the preview grid, fetches
        /// preview data and is disposed in OnClosed.
        /// </summary>
        private OdbcListElementInfoHelper _elementInfoHelper;
        /// <summary>
        /// Connection being edited: set in OnLoaded, filled by FormToElement, and assigned to the
        /// element on OK.
        /// </summary>
        private OracleConnectionInfo _innerConnection;

        // ReSharper disable once MemberCanBeProtected.Global
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            // The cast accepts null but throws InvalidCastException for any ConnectionInfo that is
            // not an OracleConnectionInfo.
            set => _innerConnection = (OracleConnectionInfo)value;
        }


        /// <summary>
        /// True only when the constructor taking an element ran; it also disables the name box and
        /// skips the duplicate-name check.
        /// </summary>
        internal bool Editing { get;  }
        
        /// <summary>
        /// In create mode this stays null until OK succeeds and then refers to _innerElement; in
        /// edit mode it is the caller's element.
        /// </summary>
        internal OracleListElementInfo Element { get; private set; }

        /// <summary>
        /// Initializes a new instance of the EditOracleDataDialog.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        internal EditOracleDataDialog()
        {
            InitializeComponent();
            // The reload indicator is hidden for Data packages.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Initializes a new instance of the EditOracleDataDialog.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <exception cref="System.ArgumentNullException">element</exception>
        // ReSharper disable once MemberCanBePrivate.Global
        internal EditOracleDataDialog(OracleListElementInfo element) : this()
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element), ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            // Only the edit path switches the title; the parameterless path keeps the title from
            // XAML.
            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditOracleDataDialog_EditOracleData");

            this.Editing = true;
            this.Element = element;
            this._innerElement = (OracleListElementInfo)this.Element.Clone();
        }

        /// <summary>
        /// Called when view was loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Create mode: no element was passed in, so an empty one is made here.
                if (_innerElement == null)
                {
                    _innerElement = new OracleListElementInfo();
                }

                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new OdbcListElementInfoHelper(_innerElement);
                }

                PreviewGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (this.Editing)
                {
                    try
                    {
                        // An ArgumentException while initialising the table only shows a message,
                        // and the dialog stays usable with an empty preview.
                        this._elementInfoHelper.InitDataTable();
                    }
                    catch (ArgumentException ae)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_"), ae);
                    }

                    // If the cloned connection is not an OracleConnectionInfo, 'as' yields null
                    // and a new empty connection is used instead.
                    _innerConnection = ((OdbcListElementInfo)_innerElement)?.Connection.Clone() as OracleConnectionInfo ?? new OracleConnectionInfo();
                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;

                    this.ListStatementTextBox.SetText(_innerElement.Statement);
                    // Fills the connection fields and selects the tab that matches
                    // IsCustomConnection.
                    this.LoadConnection();
                }
                else
                { 
                    this.NameTextBox.Focus();
                    this._innerConnection = new OracleConnectionInfo();
                }

                // Subscribed only after _innerConnection is assigned and LoadConnection has set
                // the tab, so the handler never runs on a null connection or overwrites the
                // restored flag.
                ConnectionTabs.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ConnectionTabs_SelectionChanged);
            });
        }

        /// <summary>
        /// Called when the ok button was clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation failures arrive as MessageException and are shown by the catch below.
                this.FormToElement();

                // Columns are only filled by loading preview data, so OK needs a successful load
                // first.
                if (this._innerElement.Columns.Count == 0)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                }

                List<string> datasourcesReferences = ConnectionManagerHelper.GetDatasourceReferences(_innerConnection.Id);
                ConnectionInfo connection = MainWindowViewModel.Current.Package?.Connections?[_innerConnection.Id];
                // Asks only when the package already holds a different connection with this Id
                // that other data sources share. With references {"A"} and element "A" there is no
                // prompt; {"B"} or {"A","B"} prompt.
                if (connection != null && !connection.Equals(_innerConnection) && (!datasourcesReferences.Contains(Element.Name) && datasourcesReferences.Count > 0 || datasourcesReferences.Count > 1))
                {
                    // Each referencing data source name goes on its own line after the question.
                    string datasourceString = "";
                    foreach (string datasourcesReference in datasourcesReferences)
                    {
                        datasourceString = datasourceString + "\r\n" + datasourcesReference;
                    }

                    int selected = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + datasourceString, new Dictionary<string, int>
                    {
                        { ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                        { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                        { ResourcesHelper.GetValue("_General_Cancel"), 0 }
                    });
                    // Cancel maps to 0; any value of 0 or less leaves the dialog open with nothing
                    // changed.
                    if (selected <= 0)
                    {
                        return;
                    }

                    // "Create new" renames the connection and clears its Id, detaching it from the
                    // shared one; "Update all" keeps both.
                    if (selected == 2)
                    {
                        this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        this._innerConnection.Id = null;
                    }
                }
                else
                {
                    // With no sharing conflict, the connection is always renamed after the
                    // element.
                    this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                if (!Editing)
                {
                    // Create mode: the working element itself becomes the result.
                    _innerElement.Connection = this._innerConnection;
                    Element = this._innerElement;

                    DialogResult = true;
                }
                else
                {
                    // Edit mode copies each field into the caller's object, so references held
                    // elsewhere to Element see the changes.
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);
                    Element.Name = this._innerElement.Name;
                    Element.Statement = _innerElement.Statement;
                    Element.ReloadInterval = this._innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = this._innerElement.IsEnabled;
                    Element.Connection = this._innerConnection;

                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // DialogResult stays unset on any error, so the dialog remains open for
                // correction.
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Called when the cancel button was clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing back; Element is unchanged in edit mode and remains null in
            // create mode.
            DialogResult = false;
        }

        /// <summary>
        /// Loads data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validates the form and stores the connection string in _innerConnection before
                // any fetch.
                this.FormToElement();

                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_Loading_"), async (cancellationToken) =>
                {
                    // The fetch does not resume on the UI thread, but the outer
                    // ConfigureAwait(true) does, so the callback passed to Handle can show message
                    // boxes.
                    await this._elementInfoHelper.GetPreviewDataAsync(_innerConnection, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true)).Handle(() =>
                {
                    // The callback passed to Handle validates the element and, if errors exist,
                    // joins all messages under one heading into a MessageException caught below.
                    var vr = new ValidationResultCollection();
                    _innerElement.Validate(vr);
                    if (vr.Errors.Count <= 0)
                    {
                        return;
                    }

                    var message = new StringBuilder();

                    message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    message.AppendLine();

                    foreach (var er in vr.Errors)
                    {
                        message.AppendLine(er.Message);
                    }

                    throw new MessageException(message.ToString());
                });
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Checks the form filled out by the user in the dialog and fills the instance that was given in the constructor.
        /// </summary>
        private void FormToElement()
        {
            // The JSON wording in this resource key stands as it is; it is the message for an
            // empty name.
            if (NameTextBox.Text.IsNullOrEmpty())
            {
                throw new MessageException(ResourcesHelper.GetValue("EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_"));
            }

            // A valid name is replaced in the box by its cleaned form. Otherwise a trimmed length
            // under 2 picks the "two digits" message, and anything else picks the other message.
            if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string cleanedString))
            {
                NameTextBox.Text = cleanedString;
            }
            else
            {
                
                throw new MessageException(NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
            }


            DataInfo data = ObdenixProject.Package.Data;

            // Duplicate names are checked only when creating; when editing the name box is
            // disabled.
            if (!this.Editing && data.Elements[NameTextBox.Text] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            // The default tab requires all five fields to be non-whitespace; the custom tab only
            // requires a non-empty string.
            if (this.DefaultConnection.IsSelected)
            {
                if (string.IsNullOrWhiteSpace(HostnameTextBox.Text) ||
                    string.IsNullOrWhiteSpace(PortTextBox.Text) ||
                    string.IsNullOrWhiteSpace(SidTextBox.Text) ||
                    string.IsNullOrWhiteSpace(UsernameTextBox.Text) ||
                    string.IsNullOrWhiteSpace(PasswordBox.Password))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_TheConnectionDataAreInvalid"));
                }
            }

            if (this.CustomString.IsSelected)
            {
                if (string.IsNullOrEmpty(this.CustomStringBox.Password))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_TheConnectionDataAreInvalid"));
                }
            }

            // Whitespace-only statements are rejected as well as empty ones.
            if (string.IsNullOrWhiteSpace(ListStatementTextBox.GetText()))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheStatementIsInvalid"));
            }

            if (string.IsNullOrEmpty(ListStatementTextBox.GetText()))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheStatementIsInvalid"));
            }

            if (!Editing)
            {
                _innerElement.Name = cleanedString;
            }
            // NameTextBox.Text already holds the cleaned name set above, so both modes end with
            // the cleaned value.
            _innerElement.Name = NameTextBox.Text;
            _innerElement.Statement = ListStatementTextBox.GetText();
            // An empty result means BuildOracleConnectionString already showed its own error; the
            // generic message is then thrown as well.
            string connectionString = BuildOracleConnectionString();
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheConnectionDataAreInvalid"));
            }

            // Only the connection string is written here; the connection name is set later by the
            // OK handler.
            _innerConnection.ConnectionString = connectionString;
        }

        /// <summary>
        /// Restores the oracle connection string.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        private void RestoreOracleConnectionString(string connectionString)
        {
            // A null string leaves every field as it was.
            if (connectionString == null)
            {
                return;
            }
            // A custom connection goes back whole into the custom box without being parsed.
            if (this._innerConnection.IsCustomConnection)
            {
                this.CustomStringBox.Password = connectionString;
                return;
            }

            try
            {
                // The port is written with the invariant culture, matching the parse in
                // BuildOracleConnectionString. If parsing throws, no field changes.
                new OracleDataHelper().RestoreFromOracleConnectionString(connectionString, out string hostname, out int port, out string sid, out string username, out string password);

                this.HostnameTextBox.Text = hostname;
                this.PortTextBox.Text = port.ToString(CultureInfo.InvariantCulture);
                this.SidTextBox.Text = sid;
                this.UsernameTextBox.Text = username;
                this.PasswordBox.Password = password;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Builds the oracle connection string.
        /// </summary>
        /// <returns>The connection string or string.Empty when an error did
        /// occur</returns>
        private string BuildOracleConnectionString()
        {
            // The custom string is returned as typed; FormToElement only checked it for emptiness.
            if (_innerConnection.IsCustomConnection)
            {
                return this.CustomStringBox.Password;
            }

            try
            {
                int port;

                try
                {
                    // NumberStyles.Integer allows surrounding spaces and a sign: " 1521 " gives
                    // 1521, while "15a" (FormatException) or "99999999999" (OverflowException)
                    // shows "Port not valid." and returns empty.
                    port = int.Parse(this.PortTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(this, "Port not valid.", ex, false, false);
                    return string.Empty;
                }

                return new OracleDataHelper().CreateConnectionString(this.HostnameTextBox.Text, port, this.SidTextBox.Text, this.UsernameTextBox.Text, this.PasswordBox.Password);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }

            // Reached only after CreateConnectionString threw and its error was shown.
            return string.Empty;
        }

        /// <summary>
        /// Called when view was closed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Errors here are logged, not shown, so closing always completes.
                this._elementInfoHelper.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void ConnectionTabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Convert.ToBoolean maps tab index 0 to false (separate fields) and any non-zero index
            // to true (custom string).
            _innerConnection.IsCustomConnection = Convert.ToBoolean(ConnectionTabs.SelectedIndex);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink from also navigating itself.
            e.Handled = true;
        }

        public void LoadConnection()
        {
            // Restores first, because RestoreOracleConnectionString reads IsCustomConnection. The
            // tab is set afterwards: false selects index 0, true index 1.
            RestoreOracleConnectionString(_innerConnection.ConnectionString);
            ConnectionTabs.SelectedIndex = Convert.ToInt32(_innerConnection.IsCustomConnection);
        }
    }
}
