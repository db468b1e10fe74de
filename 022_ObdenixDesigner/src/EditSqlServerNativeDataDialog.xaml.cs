/*
 * Lets the user create or edit a SQL Server native list data element and its connection. The user
 * edits working copies. When editing, the constructor clones the element and OnLoaded clones its
 * connection; in create mode OnLoaded makes new ones. FormToElement checks the form and copies it
 * into those copies, and both Load Data and OK call it first. Load Data fills the preview and
 * columns through the element helper. OK settles any conflict with a shared connection, then
 * either hands over the working element (create) or copies its values into the caller's element
 * (edit). Closing the window disposes the helper.
 */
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
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditSqlServerNativeDataDialog.xaml
    /// </summary>
    public partial class EditSqlServerNativeDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        #region Fields

        /// <summary>
        /// Working copy that the form edits. In edit mode it is a clone of Element, so Element
        /// stays unchanged until OK.
        /// </summary>
        SqlServerNativeListElementInfo _innerElement;
        /// <summary>
        /// Working connection. In edit mode it is a clone of the element's connection; otherwise
        /// OnLoaded creates a new one.
        /// </summary>
        SqlServerConnectionInfo _innerConnection;
        /// <summary>
        /// Created in OnLoaded around _innerElement. It feeds the preview grid and is disposed in
        /// OnClosed.
        /// </summary>
        SqlServerNativeListElementInfoHelper _elementInfoHelper;

        #endregion
        #region Properties

        /// <summary>
        /// Exposes the working connection through ISharedConnectionDialog. The setter casts, so
        /// assigning a ConnectionInfo that is not a SqlServerConnectionInfo throws
        /// InvalidCastException.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set => _innerConnection = (SqlServerConnectionInfo)value;
        }

        private bool Editing { get; }
        /// <summary>
        /// Result of the dialog: the caller's element when editing, or the working element after OK
        /// in create mode. In create mode it stays null before OK.
        /// </summary>
        internal SqlServerNativeListElementInfo Element { get; private set; }

        #endregion

        #region Constructors

        internal EditSqlServerNativeDataDialog()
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
        /// Edit-mode constructor. It runs the zero-argument constructor first for
        /// InitializeComponent, then rejects null and keeps a clone to edit.
        /// </summary>
        internal EditSqlServerNativeDataDialog(SqlServerNativeListElementInfo element)
            : this()
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditSqlServerNativeDataDialog_EditSQLServerData");
            Editing = true;
            Element = element;
            _innerElement = (SqlServerNativeListElementInfo)Element.Clone();
        }

        #endregion

        #region Eventhandlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Null only in create mode, where no constructor set a working element.
                if (_innerElement == null)
                {
                    _innerElement = new SqlServerNativeListElementInfo();
                }

                _elementInfoHelper = new SqlServerNativeListElementInfoHelper(_innerElement);
                PreviewGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    try
                    {
                        // If the preview table cannot be built, the error is shown but loading
                        // goes on; the message asks the user to reload the data source.
                        _elementInfoHelper.InitDataTable();
                    }
                    catch (ArgumentException ex)
                    {
                        Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this,
                            ResourcesHelper.GetValue(
                                "_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_"), ex,
                            false, false);
                    }

                    // Falls back to a new connection when the clone is not a
                    // SqlServerConnectionInfo.
                    _innerConnection = _innerElement.Connection.Clone() as SqlServerConnectionInfo ??
                                       new SqlServerConnectionInfo();
                    this.NameTextBox.Text = _innerElement.Name;
                    // The name is locked while editing, which is why FormToElement skips its
                    // duplicate-name check in this mode.
                    this.NameTextBox.IsEnabled = false;
                    this.LoadConnection();
                    this.SqlTextBox.SetText(_innerElement.SQL);
                }
                else
                {
                    
                    _innerConnection = new SqlServerConnectionInfo();

                    // New elements default to Unicode column names.
                    _innerElement.UseUnicodeColumNames = true;

                    // Prefills the server with this machine's qualified host name, since
                    // FormToElement rejects localhost addresses.
                    this.DbServerTextBox.Text = GetFqdn();
                    NameTextBox.Focus();
                }
            });
        }

        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                // Checks the form and copies it into the working element and connection. A
                // MessageException here stops the load before any query runs.
                FormToElement();

                (await TaskRunner.RunAsync(this, "Loading data...", async (cancellationToken) =>
                {
                    // Runs with the working connection; the helper fills the preview data of
                    // _innerElement.
                    await _elementInfoHelper.GetPreviewDataAsync(InnerConnection, cancellationToken).ConfigureAwait(false);
                })
                .ConfigureAwait(true))
                .Handle(() =>
                {
                    // After the task the element is validated. With no errors nothing happens;
                    // otherwise all error messages are joined into one MessageException.
                    var vrc = new ValidationResultCollection();
                    _innerElement.Validate(vrc);
                    if (vrc.Errors.Count <= 0)
                    {
                        return;
                    }

                    var sb = new StringBuilder();
                    sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    sb.AppendLine();
                    foreach (var error in vrc.Errors)
                    {
                        sb.AppendLine(error.Message);
                    }
                    throw new MessageException(sb.ToString());
                });
            })
            .ConfigureAwait(true);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                FormToElement();

                // Columns are filled only by loading data, so OK requires a successful load first.
                if (_innerElement.Columns.Count == 0)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                }

                // Check for hidden connection
                var connectionRef = ConnectionManagerHelper.GetDatasourceReferences(_innerConnection.Id);
                // The connection stored under the same Id in the current package, if there is one.
                var storedConnection = MainWindowViewModel.Current.Package?.Connections?[_innerConnection.Id];
                // Prompts only when the stored connection differs from the edited one and other
                // data sources use it. For element "A": references ["B"] prompt (not contained,
                // count 1), ["A","B"] prompt (count 2), and ["A"] alone does not.
                if (storedConnection != null && !storedConnection.Equals(_innerConnection)
                    && ((connectionRef.Contains(Element.Name) == false) && (connectionRef.Count > 0) || connectionRef.Count > 1))
                {
                    var referenceMsg = "";
                    foreach (var r in connectionRef)
                    {
                        referenceMsg = referenceMsg + "\r\n" + r;
                    }
                    var result = MessageBoxHelper.Select(this,
                        $"Do you want to update the credential information for {referenceMsg}",
                        new Dictionary<string, int>()
                        { { "Update", 1 }, { "Create new", 2 }, { "Cancel", 0 } });

                    // Cancel (0), or any non-positive result, returns and keeps the dialog open.
                    if (result <= 0)
                    {
                        return;
                    }

                    // "Create new" names the connection after the element and clears its Id, so
                    // the shared connection is not overwritten. "Update" keeps the Id and name.
                    if (result == 2)
                    {
                        _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        _innerConnection.Id = null;
                    }
                }
                else
                {
                    // When there is no conflict, the connection is renamed after the element.
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                // Create mode hands over the working element itself as Element.
                if (!Editing)
                {
                    _innerElement.Connection = _innerConnection;
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                // Edit mode copies each value into the caller's existing element instead of
                // replacing it, so outside references to Element see the changes.
                Element.Name = _innerElement.Name;
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);

                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);

                Element.Connection = _innerConnection;
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.SQL = _innerElement.SQL;
                Element.MaxItems = _innerElement.MaxItems;
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        #region Helpers

        private void FormToElement()
        {
            if (DbServerTextBox.Text.StartsWith("localhost", StringComparison.OrdinalIgnoreCase)
                || DbServerTextBox.Text.StartsWith("127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || DbServerTextBox.Text.StartsWith("::1", StringComparison.OrdinalIgnoreCase))
            {
                throw new MessageException(ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_LocalhostWillNotBeAvailableOnceYouRunYourObdenixPackageInR"));
            }

            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName))
            {
                // Names shorter than two characters after trimming get the length message; longer
                // invalid names get the allowed-characters message.
                throw new MessageException(NameTextBox.Text.Trim().Length < 2
                    ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                    : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
            }

            // Writes the cleaned name back, so both the duplicate check and the element use it.
            NameTextBox.Text = cleanedName;

            var data = ObdenixProject.Package.Data;

            // The duplicate-name check runs only in create mode.
            if (!Editing && data.Elements[this.NameTextBox.Text] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            // The catalog is required. Server, user name and password are copied without further
            // checks.
            if (string.IsNullOrEmpty(DbNameTextBox.Text))
            {
                throw new MessageException(ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_PleaseProvideAnInitialCatalogName_"));
            }

            if (!Editing)
                _innerElement.Name = cleanedName;

            _innerElement.Name = NameTextBox.Text;
            _innerElement.SQL = SqlTextBox.GetText();

            _innerConnection.Server = DbServerTextBox.Text;
            _innerConnection.Catalog = DbNameTextBox.Text;
            _innerConnection.UserName = UserNameTextBox.Text;
            _innerConnection.Password = PasswordTextBox.Password;


        }

        /// <summary>
        /// Get a FQDN for current machine
        /// </summary>
        /// <returns>FQDN as string</returns>
        private static String GetFqdn()
        {
            // Appends the domain with a leading dot unless the host name already ends with it. For
            // example, host "pc1" and domain "corp.local" give "pc1.corp.local".
            var domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties()?.DomainName;
            var hostName = System.Net.Dns.GetHostName();
            domainName = '.' + domainName;
            if (!hostName.EndsWith(domainName))
                hostName += domainName;

            return hostName;
        }
   

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Errors from Dispose are only logged, since the window is already closed.
                _elementInfoHelper.Dispose();
            }
            catch (Exception x)
            {
                LogHelper.Error(x);
            }
        }

        private async void ConnectionTestButton_Click(object sender, RoutedEventArgs e)
        {
            // Form values are read on the UI thread before the task starts. The exception is
            // captured rather than thrown, so Handle can choose the message shown.
            Exception connectionException = null;
            var serverName = this.DbServerTextBox.Text;
            var userName = this.UserNameTextBox.Text;
            var password = this.PasswordTextBox.Password;
            var dbName = this.DbNameTextBox.Text;

            (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_CheckingConnection_"), async (cancellationToken) =>
              {
                  var connectionString = SqlServerDataHelper.CreateConnectionString(serverName, dbName, userName, password);
                  using (var client = new SqlConnection(connectionString))
                  {
                      try
                      {
                          await client.OpenAsync(cancellationToken).ConfigureAwait(false);
                          client.Close();
                      }
                      catch (Exception ex)
                      {
                          connectionException = ex;
                      }
                  }

              })
            .ConfigureAwait(true))
            .Handle(() =>
            {
                if (connectionException == null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_ConnectionOK"));
                }
                else
                {
                    // The innermost message picks the text: "Login failed for user" means invalid
                    // credentials, the matched timeout text means the host is not reachable, and
                    // anything else gets a general message.
                    var msg = connectionException.GetMostInnerMessage();
                    if (msg.Contains("Login failed for user"))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_TheCredentialsAreInvalid_"), connectionException, false, false);
                    }
                    else if (msg.Contains("Anmeldungstimeout abgelaufen"))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_HostNotReachable_"), connectionException, false, false);
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSqlServerNativeDataDialog_ConnectionCouldNotBeEstablished_"), connectionException, false, false);
                    }
                }
            });


        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link through ProcessHelper and marks it handled, so the window itself does
            // not navigate.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Copies the working connection into the form, using empty strings for a null connection
        /// or null values. OnLoaded calls it in edit mode.
        /// </summary>
        public void LoadConnection()
        {
            this.DbServerTextBox.Text = _innerConnection?.Server ?? string.Empty;
            this.UserNameTextBox.Text = _innerConnection?.UserName ?? string.Empty;
            this.PasswordTextBox.Password = _innerConnection?.Password ?? string.Empty;
            this.DbNameTextBox.Text = _innerConnection?.Catalog ?? string.Empty;

        }

        #endregion
    }
}
