/*
 * A WPF dialog that creates or edits a network-share file list data source, along with the share
 * connection and credentials it uses. The edit constructor clones the given element and its
 * connection, so all form work happens on private copies. The OK handler copies the result back
 * into the caller's instance, or hands over the new copy. OnLoaded builds the helper that drives
 * the preview grid. FormToElement pushes the form fields into the copies and must run before a
 * preview or a save. UpdateConnection decides whether an edited shared connection is updated for
 * every data source or split off as a new one.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditNetworkFilesDataDialog.xaml
    /// </summary>
    public partial class EditNetworkFilesDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy of the element. The form is written here, and Element is touched only when
        /// OK succeeds.
        /// </summary>
        private NetworkFilesListElementInfo _innerElement = null;
        /// <summary>
        /// Working copy of the connection. It is created empty in OnLoaded when no element, or an
        /// element without a connection, was supplied.
        /// </summary>
        private ConnectionManager.NetworkShareFileDirectResourceConnectionInfo _innerConnection = null;
        /// <summary>
        /// Created once in OnLoaded over the two working copies, and disposed in OnClosed.
        /// </summary>
        private NetworkFilesListElementInfoHelper _elementInfoHelper = null;

        /// <summary>
        /// True only when the edit constructor received a non-null element. It selects copy-back
        /// versus hand-over in OnOKButtonClick and skips the duplicate-name check.
        /// </summary>
        private bool Editing { get; }
        /// <summary>
        /// In edit mode this is the caller's original instance. In create mode it stays null until
        /// OK assigns the working copy.
        /// </summary>
        internal NetworkFilesListElementInfo Element { get; private set; } = null;

        /// <summary>
        /// Interaction logic for EditNetworkFilesDataDialog
        /// </summary>
        internal EditNetworkFilesDataDialog()
        {
            InitializeComponent();

            // Data packages have no reload setting, so the reload indicator and its separator are
            // hidden.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        internal EditNetworkFilesDataDialog(NetworkFilesListElementInfo element)
          : this()
        {
            // A null element leaves Editing false, so the dialog behaves exactly as in create
            // mode.
            if (element == null)
                return;

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditNetworkFilesDataDialog_EditNetworkShareFiles");

            Editing = true;

            // The edits go to clones, so Cancel leaves the caller's element and connection
            // unchanged. A connection of another type becomes null through the as cast and is
            // replaced in OnLoaded.
            _innerConnection = element.Connection?.Clone() as ConnectionManager.NetworkShareFileDirectResourceConnectionInfo;
            _innerElement = (NetworkFilesListElementInfo)element.Clone();

            Element = element;
        }

        public ConnectionManager.ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            // This is a direct cast, so assigning a connection of any other type throws
            // InvalidCastException. Null passes through.
            set => _innerConnection = (ConnectionManager.NetworkShareFileDirectResourceConnectionInfo)value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The null checks make repeated Loaded events reuse the existing copies and helper
                // instead of replacing them.
                if (_innerElement == null)
                    _innerElement = new NetworkFilesListElementInfo();

                if (_innerConnection == null)
                    _innerConnection = new ConnectionManager.NetworkShareFileDirectResourceConnectionInfo();

                if (_elementInfoHelper == null)
                    _elementInfoHelper = new NetworkFilesListElementInfoHelper(_innerElement, _innerConnection);

                NetworkFilesColumnsGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    // Rebuilds the helper's table before the form is filled in edit mode.
                    _elementInfoHelper.InitDataTable();

                    NameTextBox.Text = _innerElement.Name;
                    // The name is locked while editing. The duplicate-name check in
                    // OnOKButtonClick runs only for new elements.
                    NameTextBox.IsEnabled = false;
                    FolderPathTextBox.Text = _innerElement.UNCFolder ?? string.Empty;
                    CheckSubfoldersCheckBox.IsChecked = _innerElement.CheckSubfolders;
                    IncludeFoldersCheckBox.IsChecked = _innerElement.IncludeFolders;
                    // MaxItems is stored as text. A value that does not parse, such as an empty
                    // string, shows as 0.
                    MaxRowsTextBox.MaxRows = int.TryParse(_innerElement.MaxItems, out var maxRows) ? maxRows : 0;
                }
                else
                {
                    FolderPathTextBox.Text = @"\\server\folder";
                    NameTextBox.Focus();
                }

                // Runs after the helper exists, so the credentials and the helper's connection are
                // both set from _innerConnection.
                LoadConnection();
            });
        }

        /// <summary>
        /// This handler is async void, so the catch block is the only place its exceptions are
        /// handled. Both failure paths clear the preview so that OK cannot accept stale columns.
        /// </summary>
        private async void LoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes the current form values into the working copies before the preview is
                // fetched.
                if (!FormToElement()) return;

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), async (cancellationToken) => 
                {
                    await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    var validation = new ValidationResultCollection();
                    // Validation runs only after the preview has loaded. Any error discards the
                    // preview data along with the message.
                    _innerElement.Validate(validation);

                    if (validation.Errors.Count > 0)
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        sb.AppendLine();

                        foreach (var vr in validation.Errors)
                            sb.AppendLine(vr.Message);

                        MessageBoxHelper.ShowError(this, sb.ToString());
                        _elementInfoHelper.ClearPreviewData();
                    }
                });
            }
            catch (Exception ex)
            {
                _elementInfoHelper.ClearPreviewData();
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Handles an event when the OK button is clicked.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // On failure, names shorter than two characters after trimming get their own
                // message. On success, the out value replaces the name box text, and FormToElement
                // then copies it.
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var errorOccured))
                {
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }
                else NameTextBox.Text = errorOccured;

                if (!FormToElement()) return;

                // The element's columns come from the preview, so a save is refused until data has
                // been loaded.
                if (_elementInfoHelper.LastPreviewData == null || !_elementInfoHelper.LastPreviewData.HasData())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                var data = ObdenixProject.Package.Data;
                // Only new elements are checked against the package's existing data elements by
                // name.
                if (Editing == false && data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    return;
                }

                // UpdateConnection may rename the connection or clear its Id, so it must run
                // before the connection is attached to the element.
                if (!UpdateConnection(_innerConnection)) return;

                _innerElement.Connection = _innerConnection;

                if (!Editing)
                {
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                // In edit mode the fields are copied into the existing instance rather than
                // replacing it, so anything that holds Element sees the update.
                Element.Name = _innerElement.Name;
                Element.UNCFolder = _innerElement.UNCFolder;
                Element.CheckSubfolders = _innerElement.CheckSubfolders;
                Element.IncludeFolders = _innerElement.IncludeFolders;
                Element.MaxItems = _innerElement.MaxItems;
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.Connection = _innerConnection;

                // Columns and items are replaced wholesale with the working copy's lists.
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);
                Element.Value = _innerElement.Value;

                DialogResult = true;
            });
        }

        /// <summary>
        /// Handles an event when the Cancel button is clicked.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Errors during disposal are logged rather than thrown, so closing the window
                // always completes.
                _elementInfoHelper?.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        public void LoadConnection()
        {
            UserNameTextBox.Text = _innerConnection?.UserName ?? string.Empty;
            PasswordTextBox.Password = _innerConnection?.Password ?? string.Empty;

            // Keeps the helper's connection in step with _innerConnection when this method is
            // called after the helper exists.
            if (_elementInfoHelper != null)
                _elementInfoHelper.Connection = _innerConnection;
        }

        private bool UpdateConnection(ConnectionManager.ConnectionInfo innerConnection)
        {
            if (innerConnection == null)
                return true;

            var reference = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            var connection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];

            // A prompt appears only when the package already holds a connection with this Id that
            // differs from the edited copy and other data sources use it. For references {"B"}
            // with element "A", or {"A","B"} with element "A", the user is asked. For {"A"} with
            // element "A" there is no prompt, and the connection is just renamed.
            if (connection != null && !connection.Equals(innerConnection)
                && ((!reference.Contains(_innerElement.Name) && reference.Count > 0) || reference.Count > 1))
            {
                var update = string.Empty;

                foreach (var r in reference)
                    update += "\r\n" + r;

                var result = MessageBoxHelper.Select(this,
                    ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + update,
                    new Dictionary<string, int>
                    {
                        {ResourcesHelper.GetValue("_General_UpdateAll"), 1},
                        {ResourcesHelper.GetValue("_General_CreateNew"), 2},
                        {ResourcesHelper.GetValue("_General_Cancel"), 0}
                    });

                // Cancel (0), or any non-positive result, aborts the save. "Update all" (1) keeps
                // the Id and name, so the shared connection is overwritten.
                if (result <= 0)
                    return false;

                if (result == 2)
                {
                    innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                    // Clearing the Id detaches this copy from the shared connection, so it is
                    // stored as a new connection named after the element.
                    innerConnection.Id = null;
                }
            }
            else
                _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);

            return true;
        }

        private bool FormToElement()
        {
            // Paths under three characters after trimming are rejected, and the preview is cleared
            // as well.
            if (FolderPathTextBox.Text.Trim().Length < 3)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseEnterAValidFilePath_UNC_"));
                _elementInfoHelper.ClearPreviewData();
                return false;
            }

            _innerElement.Name = NameTextBox.Text;
            _innerElement.UNCFolder = FolderPathTextBox.Text.Trim();
            _innerElement.CheckSubfolders = CheckSubfoldersCheckBox.IsChecked.GetValueOrDefault();
            _innerElement.IncludeFolders = IncludeFoldersCheckBox.IsChecked.GetValueOrDefault();
            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString(System.Globalization.CultureInfo.InvariantCulture);

            var username = string.Empty;
            var domain = string.Empty;
            // A user name that cannot be split into user and domain only produces a warning. The
            // save still continues with the helper's outputs.
            if (UserNameTextBox.Text.Length != 0 && UserHelper.TryGetUserNameAndDomain(UserNameTextBox.Text, out username, out domain) == false)
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("NetworkResourceFileDirectDialog_DomainIsMissing"));

            // An empty box stores an empty user name. Otherwise, when the helper yields a domain,
            // the stored value is the domain, a backslash, then the user name.
            _innerConnection.UserName = UserNameTextBox.Text.Length == 0 ? string.Empty : string.IsNullOrEmpty(domain) ? username : domain + "\\" + username;
            _innerConnection.Password = PasswordTextBox.Password;
            _elementInfoHelper.Connection = _innerConnection;

            return true;
        }
    }
}
