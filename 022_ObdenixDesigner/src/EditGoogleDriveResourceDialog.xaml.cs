/*
 * Runs a WPF dialog that creates or edits a Google Drive resource entry in the project package.
 * The create constructor builds a fresh working resource from an identifier, display name,
 * connection and MIME type; the edit constructor clones an existing resource and keeps the
 * original in Resource. Loading, authorizing and picking a file all change only InnerResource and
 * InnerConnection. OnOkButtonClick validates the name, writes the working values into Resource and
 * closes the dialog with a true result, which callers read Resource after.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Linq;

using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Views;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditGoogleDriveResourceDialog.xaml
    /// </summary>
    public partial class EditGoogleDriveResourceDialog
    {
        /// <summary>
        /// Set only by the edit constructor; it decides whether ReloadIndicator receives the
        /// original resource and whether the picker opens in the file's parent folder.
        /// </summary>
        private bool _editing;
        internal GoogleDriveConnectionInfo InnerConnection;
        internal GoogleDriveResource2Info InnerResource;
        /// <summary>
        /// Null in create mode until OK adopts InnerResource as the result.
        /// </summary>
        internal GoogleDriveResource2Info Resource;
        private readonly string _authorizedText = ResourcesHelper.GetValue("_General_EditAuthorization");
        private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_NotAuthorized");

        internal EditGoogleDriveResourceDialog(string cloudResourceIdentifier, string displayName, GoogleDriveConnectionInfo connection, string mimeType = null)
        {
            InitializeComponent();
            _editing = false;
            InnerConnection = connection;
            InnerResource = new GoogleDriveResource2Info();
            InnerResource.CloudResourceIndentifier = cloudResourceIdentifier;
            InnerResource.Name = displayName;
            InnerResource.MimeType = mimeType ?? string.Empty;
            InnerResource.Connection = InnerConnection;
        }

        internal EditGoogleDriveResourceDialog(GoogleDriveResource2Info resource)
        {
            InitializeComponent();
            _editing = true;
            Resource = resource;
            // Edits go to the clone, so field changes reach Resource only through the copy-back in
            // OnOkButtonClick, and cancelling leaves Resource as it was.
            InnerResource = Resource.Clone() as GoogleDriveResource2Info;
            InnerConnection = Resource.Connection;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(delegate
            {
                // The indicator always edits the working copy, so reload settings it changes are
                // copied back on OK like the other fields.
                ReloadIndicator.InnerResource = InnerResource;

                if (_editing) ReloadIndicator.Resource = Resource;

                var validName = ConvertHelper.ConvertToValidName(InnerResource.Name);
                NameTextBox.Text = validName;

                FileIdentifierTextBox.Text = InnerResource.CloudResourceIndentifier;

                NameTextBox.Focus();
                        
                // 更新Google Drive授权文本
                UpdateGoogleDriveAuthorizationText();
            });
        }

        private async void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // True when creating, because Resource is null, or when the text differs ignoring
                // case. For example, editing "Sales" to "sales" counts as unchanged, so name keeps
                // "Sales" and the case change is not saved.
                var nameHasChanged = Resource?.Name == null || !NameTextBox.Text.Equals(Resource.Name, StringComparison.InvariantCultureIgnoreCase);
                var name = Resource?.Name ?? string.Empty;
                
                // Empty text is always rejected; other text is validated only when changed, and
                // the cleaned result comes back through name.
                if (NameTextBox.Text.Length == 0 || nameHasChanged && !ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out name))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                    return;
                }
                
                // Compares the cleaned name against every package resource, ignoring case; it is
                // skipped for an unchanged name so an edited resource does not match itself.
                if (nameHasChanged && ObdenixProject.Package.Resources.Any(r =>
                        r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_TheResourceNameIsAlreadyUsed"));
                    return;
                }

                // names are valid
                InnerResource.Name = name;
                InnerResource.Connection = InnerConnection;
                
                // When editing, fields are copied into the existing instance rather than replacing
                // it, so other holders of that object see the new values.
                if (Resource == null)
                {
                    Resource = InnerResource;
                }
                else
                {
                    Resource.Name = InnerResource.Name;
                    Resource.CloudResourceIndentifier = InnerResource.CloudResourceIndentifier;
                    Resource.MimeType = InnerResource.MimeType;
                    Resource.Connection = InnerConnection;
                    Resource.ReloadInterval = InnerResource.ReloadInterval;
                    Resource.ReloadState = InnerResource.ReloadState;
                }

                // Setting DialogResult closes the modal dialog and returns true from ShowDialog.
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
        /// Without a token the label shows not authorized at once; otherwise it is set only after
        /// the connection test completes.
        /// </summary>
        private async void UpdateGoogleDriveAuthorizationText()
        {
            var ci = this.InnerConnection;
            if (ci != null && ci.Token != null)
            {
                var connected = await GoogleHelper.TestConnection(ci);
                GoogleDriveAuthorize.Content = connected ? _authorizedText : _notAuthorizedText;
            }
            else
            {
                GoogleDriveAuthorize.Content = _notAuthorizedText;
            }
        }

        private async void OnGoogleDriveAuthorizeButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var ci = this.InnerConnection;
                if (ci == null)
                {
                    // A newly created connection is stored on the dialog so OK attaches it to the
                    // resource.
                    this.InnerConnection = ci = new GoogleDriveConnectionInfo();
                }

                // Any failure while authenticating is reported by the catch, and the token and
                // label stay unchanged.
                var tok = await GoogleHelper.AuthenticateAndGetTokenAsync();
                ci.Token = tok;
                UpdateGoogleDriveAuthorizationText();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnGoogleDriveButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(delegate
            {
                var conn = this.InnerConnection;

                // The picker opens only when the connection holds a non-empty access token;
                // otherwise the click does nothing.
                if (conn != null && !string.IsNullOrEmpty(conn.Token?.AccessToken))
                {
                    var form = new GoogleDriveAuthAndPickerDialog(conn) { Owner = Window.GetWindow(this) };
                    // 如果是编辑模式且存在资源标识符，获取文件的parent folder ID并设置为父目录
                    if (this._editing && !string.IsNullOrEmpty(InnerResource.CloudResourceIndentifier))
                    {
                        try 
                        {
                            // 获取文件的parent folder ID并设置为父目录参数
                            var parentFolderId = Task.Run(() => GoogleHelper.GetFileParentFolderIdAsync(conn.Token, InnerResource.CloudResourceIndentifier)).GetAwaiter().GetResult();
                            form.ParentFolderId = parentFolderId;
                        }
                        catch 
                        {
                            // 如果获取失败，忽略错误继续打开对话框（使用根目录）
                        }
                    }

                    var res = form.ShowDialog();
                    // A file is taken only when the picker returned true and did not flag itself
                    // cancelled.
                    if (res.GetValueOrDefault() && !form.IsCancel)
                    {
                        this.FileIdentifierTextBox.Text = form.FileIdentifier;
                        this.NameTextBox.Text = ConvertHelper.ConvertToValidName(form.DisplayName);
                        this.InnerResource.CloudResourceIndentifier = form.FileIdentifier;
                        this.InnerResource.MimeType = form.MimeType;
                        // The picker's connection replaces the dialog's, so the chosen file and
                        // the connection that found it are saved together.
                        this.InnerConnection = (GoogleDriveConnectionInfo)form.InnerConnection;
                    }
                }
            });
        }
    }
}
