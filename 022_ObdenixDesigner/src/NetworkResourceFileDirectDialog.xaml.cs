/*
 * Provides a WPF dialog that creates or edits a resource pointing at a file on a network share,
 * along with the credentials used to reach it. Both constructors set up working copies in
 * InnerResource and the inner connection. The form writes only into these copies, and Resource
 * changes only when OK succeeds. OK and Test Connection both start with FormToInnerElement, which
 * checks the form and copies it into the working copies; OK then runs UpdateConnection to settle
 * shared-connection conflicts before copying values back. For a new resource, the name box follows
 * the file path until the user types a name, tracked by _autoNaming and _internalNameChange.
 */
using NetworkConnection = Obdenix.Runtime.NetworkConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for NetworkResourceFileDirectDialog.xaml
    /// </summary>
    public partial class NetworkResourceFileDirectDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Starting text of the path box for a new resource; it has no extension, so it never
        /// produces an automatic name.
        /// </summary>
        private const string _defaultFile = @"\\server\share";

        /// <summary>
        /// True while the name box may still be filled from the file path; it turns false once the
        /// user edits the name, and it is false from the start when editing.
        /// </summary>
        private bool _autoNaming;
        /// <summary>
        /// Set around code writes to NameTextBox so OnNameTextBoxTextChanged can tell them apart
        /// from user typing.
        /// </summary>
        private bool _internalNameChange;

        private NetworkShareFileDirectResourceConnectionInfo _innerConnection;
        public ConnectionInfo InnerConnection
        {
            // The cast throws for a ConnectionInfo of any other type; null passes through as null.
            set => _innerConnection = (NetworkShareFileDirectResourceConnectionInfo)value;
            get => _innerConnection;
        }

        private bool _editing;

        internal NetworkShareFileDirectResourceInfo Resource { get; private set; }

        internal NetworkShareFileDirectResourceInfo InnerResource { get; private set; }

        internal NetworkResourceFileDirectDialog()
        {
            InitializeComponent();
            this.Resource = new NetworkShareFileDirectResourceInfo();
            this.InnerResource = new NetworkShareFileDirectResourceInfo();
            _innerConnection = new NetworkShareFileDirectResourceConnectionInfo();
            _editing = false;
        }

        /// <summary>
        /// Edit mode works on clones, so Cancel leaves the passed resource and its connection
        /// untouched.
        /// </summary>
        internal NetworkResourceFileDirectDialog(NetworkShareFileDirectResourceInfo resource)
        {
            InitializeComponent();

            this.Resource = resource;
            this.InnerResource = resource?.Clone() as NetworkShareFileDirectResourceInfo;
            InnerConnection = resource?.Connection?.Clone() as NetworkShareFileDirectResourceConnectionInfo;
            _editing = true;

            // Runs after InitializeComponent so the credential boxes exist; a null cloned
            // connection leaves them empty.
            LoadConnection();
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                _internalNameChange = false;

                ReloadIndicator.InnerResource = InnerResource;
                if (_editing)
                {
                    _autoNaming = false;

                    ReloadIndicator.Resource = this.Resource;
                    NameTextBox.Text = this.Resource.Name;
                    FilePathTextBox.Text = this.Resource.FilePath ?? string.Empty;
                }
                else
                {
                    _autoNaming = true;
                    // Handlers are wired only for new resources, so loading an existing name and
                    // path in edit mode never triggers automatic naming.
                    NameTextBox.TextChanged += OnNameTextBoxTextChanged;
                    FilePathTextBox.TextChanged += OnFilePathTextBoxTextChanged;

                    // This assignment already goes through OnFilePathTextBoxTextChanged, which
                    // returns early because the path has no extension.
                    FilePathTextBox.Text = _defaultFile;
                }

                FilePathTextBox.Focus();
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Order matters: the working copies must hold the form values before
                // UpdateConnection names the connection after InnerResource.Name.
                if (!FormToInnerElement()) { return; }

                // False means the user cancelled the shared-connection prompt; the dialog stays
                // open.
                if (!UpdateConnection(_innerConnection)) { return; }

                if (!_editing)
                {
                    // A new resource takes the working copy itself as the result object.
                    this.Resource = this.InnerResource;
                }
                else
                {
                    // When editing, fields are copied one by one so the caller's existing object
                    // keeps its identity.
                    this.Resource.Name = InnerResource.Name;
                    this.Resource.FilePath = InnerResource.FilePath;
                    this.Resource.ReloadInterval = InnerResource.ReloadInterval;
                    this.Resource.ReloadState = InnerResource.ReloadState;
                }
                // Assigned in both modes; after "Create new" in UpdateConnection this connection
                // carries a null Id.
                this.Resource.Connection = (NetworkShareFileDirectResourceConnectionInfo)InnerConnection;
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private async void OnTestConnectionButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (!FormToInnerElement()) { return; }

                // Runs under a loading indicator; exceptions thrown inside end up in the returned
                // result instead of propagating here.
                var result = await TaskRunner.RunAsync(this,
                    ResourcesHelper.GetValue("_General_LoadingData_"),
                    async () =>
                    {
                        string filePath;
                        // Script expressions in the path are evaluated first, so the check runs on
                        // the resolved path.
                        if (ScriptHelper.ContainsCode(InnerResource.FilePath))
                        {
                            filePath = ScriptHelper.EvalText(InnerResource.FilePath);
                        }
                        else
                        {
                            filePath = InnerResource.FilePath;
                        }

                        // Without both a user name and a password, the file is checked with the
                        // process's own access rights.
                        if (_innerConnection.UserName.IsNullOrEmpty()
                            || _innerConnection.Password.IsNullOrEmpty())
                        {
                            if (!System.IO.File.Exists(filePath))
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_PleaseEnterAValidFilePath_UNC_"));
                            }
                            return;
                        }

                        // The session is opened to the containing folder, e.g.
                        // \\server\share\data.csv gives \\server\share.
                        var directoryName = System.IO.Path.GetDirectoryName(filePath);
                        UserHelper.TryGetUserNameAndDomain(_innerConnection.UserName, out var userName, out var domain);
                        var credential =
                            new NetworkCredential(userName, _innerConnection.Password, domain);
                        // Disposing ends the session once the existence check is done, whether or
                        // not it passed.
                        using (var connection = new NetworkConnection(directoryName, credential))
                        {
                            await connection.InitializeNetworkNameAsync().ConfigureAwait(false);
                            if (!System.IO.File.Exists(filePath))
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_PleaseEnterAValidFilePath_UNC_"));
                            }
                        }
                    }
                );

                // A SocketException gets its own message with the exception text; the handled flag
                // is passed on to Handle below.
                var handled = result.HandleError<SocketException>(socketException =>
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue("NetworkResourceFileDirectDialog_ConnectionFailed") + "\r\n" +
                        socketException.Message));

                result.Handle(() => MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("NetworkResourceFileDirectDialog_ConnectionOK_")), true, true, !handled);
            });
        }

        private void OnNameTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Any change not made by code turns automatic naming off for good, and both
                // handlers are detached.
                if (!_internalNameChange)
                {
                    _autoNaming = false;
                }

                if (!_autoNaming)
                {
                    NameTextBox.TextChanged -= OnNameTextBoxTextChanged;
                    FilePathTextBox.TextChanged -= OnFilePathTextBoxTextChanged;
                }
            });
        }

        private void OnFilePathTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (!_autoNaming) { return; }

                try
                {
                    var filePathAndName = ScriptHelper.ContainsCode(FilePathTextBox.Text) ?
                        ScriptHelper.EvalText(FilePathTextBox.Text) : FilePathTextBox.Text;

                    var extension = System.IO.Path.GetExtension(filePathAndName);
                    // A path without an extension names no file yet, so the current name is left
                    // alone.
                    if (string.IsNullOrEmpty(extension)) { return; }

                    var baseName = ConvertHelper.ConvertToValidName(System.IO.Path.GetFileName(filePathAndName));
                    var tempName = baseName;

                    // Candidates checked are baseName, then baseName_1 up to baseName_999; e.g. if
                    // "X" is taken and "X_1" is free, the name becomes X_1. If every candidate is
                    // taken, the name is not changed.
                    for (int i = 1; i <= 1000; i++)
                    {
                        // The resource's own current name counts as free, so it is not suffixed
                        // against itself.
                        var isOwnName = !String.IsNullOrEmpty(this.Resource?.Name) && this.Resource.Name.Equals(tempName, StringComparison.InvariantCultureIgnoreCase);
                        var contains = !isOwnName && ObdenixProject.Package.Resources.Any(r => r.Name.Equals(tempName, StringComparison.InvariantCultureIgnoreCase));

                        if (!contains)
                        {
                            this._internalNameChange = true;
                            NameTextBox.Text = tempName;
                            break;
                        }
                        else
                        {
                            tempName = $"{baseName}_{i}";
                        }
                    }
                }
                catch
                {
                    // Any failure, such as a script that fails to evaluate or a path that cannot
                    // be parsed, clears the name while still flagged as a code change.
                    this._internalNameChange = true;
                    NameTextBox.Text = string.Empty;
                }
                finally
                {
                    // Reset so the next keystroke in the name box is treated as a user edit.
                    this._internalNameChange = false;
                }
            });
        }

        private bool FormToInnerElement()
        {
            // Paths shorter than three characters are rejected before anything else is checked.
            if (FilePathTextBox.Text.Length < 3)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseEnterAValidFilePath_UNC_"));
                return false;
            }

            // A name that differs only in casing from the existing one counts as unchanged, so it
            // skips validation and the duplicate check. This also means the resource never
            // collides with itself in the package list.
            bool isNewName = this.Resource?.Name == null || !NameTextBox.Text.Equals(this.Resource.Name, StringComparison.InvariantCultureIgnoreCase);
            // The default keeps the existing name, so editing "Sales" to "SALES" saves "Sales".
            var syntaxCheckedName = this.Resource?.Name ?? string.Empty;
            // An empty name is rejected even when it is not new.
            if (NameTextBox.Text.Length == 0 ||
                isNewName && !ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out syntaxCheckedName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                return false;
            }

            if (isNewName &&
                ObdenixProject.Package.Resources.Any(
                    r => r.Name.Equals(syntaxCheckedName, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_TheResourceNameIsAlreadyUsed"));
                return false;
            }

            InnerResource.Name = syntaxCheckedName;

            var userName = string.Empty;
            var domain = string.Empty;

            // Missing credentials only produce a warning; saving continues, and the stored user
            // name becomes empty.
            if (UserNameTextBox.Text.Length == 0 || PasswordTextBox.Password.Length == 0)
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("NetworkResourceFileDirectDialog_UsernameOrPasswordMissing"));
            }
            else if (UserNameTextBox.Text.Length != 0 && !UserHelper.TryGetUserNameAndDomain(UserNameTextBox.Text, out userName, out domain))
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("NetworkResourceFileDirectDialog_DomainIsMissing"));
            }

            _innerConnection.UserName = string.IsNullOrEmpty(domain) ? userName : domain + @"\" + userName;
            // The password is stored even when the user name was missing.
            _innerConnection.Password = PasswordTextBox.Password;

            InnerResource.FilePath = FilePathTextBox.Text;

            return true;
        }

        private bool UpdateConnection(ConnectionInfo innerConnection)
        {
            // Data sources that use a connection with this Id; the count decides whether the
            // change affects others.
            var datasourceReferences = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            // The copy stored in the package; it differs from the working copy when the user
            // changed credentials.
            var connection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
            if (connection is not null &&
                !connection.Equals(innerConnection))
            {
                // A prompt is needed for a new resource with any existing reference, or when
                // editing with more than one reference.
                if (datasourceReferences.Count > 0 && !_editing || datasourceReferences.Count > 1)
                {
                    var updateExisting = string.Empty;
                    foreach (var reference in datasourceReferences)
                    {
                        updateExisting += "\r\n" + reference;
                    }

                    var result = MessageBoxHelper.Select(this,
                        ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") +
                        updateExisting,
                        new Dictionary<string, int>()
                            {
                                { ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                                { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                                { ResourcesHelper.GetValue("_General_Cancel"), 0 }
                            }
                    );
                    switch (result)
                    {
                        // "Update all" keeps Id and Name, so saving overwrites the shared
                        // connection for every listed data source.
                        case 1:
                            break;
                        case 2:
                            // Create new: a null Id makes the connection be stored as a separate
                            // one, and it is named after the resource.
                            innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(InnerResource.Name);
                            // A null Id makes the connection be stored separately from the shared
                            // one.
                            innerConnection.Id = null;
                            break;
                        // Cancel, or any other result, aborts OK.
                        default:
                            return false;
                    }
                    // Returns before the rename below, so a shared connection chosen for update
                    // keeps its name.
                    return true;
                }
            }

            // Shared connections the user chose to update keep their name. All other paths rename
            // the connection after the resource.
            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(InnerResource.Name);

            return true;
        }

        /// <summary>
        /// Fills the credential boxes from the inner connection; a null connection or null fields
        /// give empty boxes.
        /// </summary>
        public void LoadConnection()
        {
            UserNameTextBox.Text = _innerConnection?.UserName ?? string.Empty;
            PasswordTextBox.Password = _innerConnection?.Password ?? string.Empty;
        }
    }
}
