/*
 * Creates or edits a cloud-hosted resource. The first constructor builds a new resource of the
 * provider type taken from a connection. The second clones an existing resource, so edits stay off
 * the original until OK. On load the dialog proposes a free name, fills the text boxes and starts
 * a background authorization check; the authorize button opens a provider sign-in dialog and runs
 * that check again. OK validates the name, then either adopts the working copy or copies name and
 * reload settings onto the original, and stores the checked token on the connection and, when
 * authorized, on every package resource of the same provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Microsoft.Win32;
using System.Linq;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    public partial class EditCloudResourceDialog : Window
    {
        #region Variables

        private readonly string _authorizedText = ResourcesHelper.GetValue("_General_IsAuthorized");
        private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_NotAuthorized");
        private readonly string _authorizingText = ResourcesHelper.GetValue("EditCloudResourceDialog_Authorizing_");
        /// <summary>
        /// Token picked by AuthorizeAsync; OK writes it to InnerConnection whether or not the check
        /// succeeded.
        /// </summary>
        private string _authToken;
        private bool _isAuthorized;
        /// <summary>
        /// True when an existing resource is wrapped; only then does the reload indicator also
        /// receive the original.
        /// </summary>
        private bool _editing;

        /// <summary>
        /// InnerConnection is the connection that OK writes the token to.
        /// </summary>
        internal CloudResourceConnectionInfo InnerConnection;
        /// <summary>
        /// InnerResource is the working copy shown in the controls; Resource is null when creating,
        /// the edited original otherwise, and is the result after OK.
        /// </summary>
        internal CloudResourceInfo InnerResource;
        internal CloudResourceInfo Resource;

        #endregion

        #region Constructor / Loaded / Ok / Cancel

        internal EditCloudResourceDialog(string cloudResourceIdentifier, CloudResourceConnectionInfo connection)
        {
            InitializeComponent();

            _editing = false;
            InnerConnection = connection;
            // With a null connection the null-conditional yields null and falls to the throwing
            // arm, as does any provider besides these four.
            InnerResource = InnerConnection?.CloudSourceType switch
            {
                FileSourceType.Dropbox => new DropboxResourceInfo(),
                FileSourceType.GoogleDrive => new GoogleDriveResourceInfo(),
                FileSourceType.OneDrive => new OneDriveResourceInfo(),
                FileSourceType.SharePoint => new SharePointResourceInfo(),
                _ => throw new ArgumentOutOfRangeException(ResourcesHelper.GetValue("EditCloudResourceDialog_NoValidCloudResourceTypeSpecified"))
            };
            InnerResource.CloudResourceIndentifier = cloudResourceIdentifier;
            InnerResource.Connection = InnerConnection;
        }

        internal EditCloudResourceDialog(CloudResourceInfo resource)
        {
            InitializeComponent();

            _editing = true;
            Resource = resource;
            // The clone takes the reload indicator's changes until OK copies name and reload
            // settings back; the connection is taken from the original resource.
            InnerResource = Resource.Clone() as CloudResourceInfo;
            InnerConnection = (CloudResourceConnectionInfo)Resource.Connection;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                ReloadIndicator.InnerResource = InnerResource;
                if (_editing)
                {
                    ReloadIndicator.Resource = Resource;
                }

                // derive the name from the file part of the identifier
                string name = ConvertHelper.ConvertToValidName(InnerResource.CloudResourceIndentifier.Replace('/', '\\').Split('\\').Last());

                // get a free datasource name
                if (string.IsNullOrEmpty(InnerResource.Name) && ConvertHelper.ValidateAndCleanDataSourceName(name, out var tempName))
                {
                    name = tempName;
                    // Runs only when the resource has no name yet and the derived name cleans up.
                    // E.g. if "Sales" is taken: i=1 checks "Sales" and moves to "Sales_1", i=2
                    // checks "Sales_1", and so on; the last name checked is "Sales_999", and if
                    // all are taken Name stays empty.
                    for (int i = 1; i <= 1000; i++)
                    {
                        if (!ObdenixProject.Package.Resources.Any(r => r.Name.Equals(tempName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            InnerResource.Name = tempName;
                            break;
                        }
                        tempName = $"{name}_{i}";
                    }
                }
                
                NameTextBox.Text = InnerResource.Name;
                FileIdentifierTextBox.Text = InnerResource.CloudResourceIndentifier;
                NameTextBox.Focus();

                // Not awaited, so the window stays responsive; the button shows the authorizing
                // text and stays disabled until the check ends.
                _ = AuthorizeAsync();
            });
        }

        private async void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Other resources of this provider get the token only when the last check passed.
                if (_isAuthorized)
                {
                    // Update the token of all other cloud resources using the same CloudSourceType
                    var cloudSourceType = InnerResource.GetFileSourceType();
                    foreach (var i in MainWindow.Current.ViewModel.Package.Resources.Where(res => res is CloudResourceInfo ciRes && ciRes.GetFileSourceType() == cloudSourceType).Select(res => (CloudResourceInfo)res))
                    {
                        ((CloudResourceConnectionInfo)i.Connection).Token = _authToken;
                    }
                }

                // True when creating, or when the text differs from the stored name ignoring case.
                // A case-only edit such as "sales" for "Sales" counts as unchanged and keeps
                // "Sales".
                bool isNameChange = Resource?.Name == null || !NameTextBox.Text.Equals(Resource.Name, StringComparison.InvariantCultureIgnoreCase);
                string dataSourceName = Resource?.Name ?? string.Empty;
                // Empty text is always rejected; other text is validated and cleaned only when it
                // is a change.
                if (NameTextBox.Text.Length == 0 || (isNameChange && !ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out dataSourceName)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                    return;
                }

                // The case-insensitive duplicate check is skipped for an unchanged name, so the
                // resource does not collide with itself.
                if (isNameChange && ObdenixProject.Package.Resources.Any(r => r.Name.Equals(dataSourceName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_TheResourceNameIsAlreadyUsed"));
                    return;
                }

                InnerResource.Name = dataSourceName;
                // Creating adopts the working copy; editing copies back only name and reload
                // settings, leaving the original's other fields as they were.
                if (Resource == null)
                {
                    Resource = InnerResource;
                }
                else
                {
                    Resource.Name = InnerResource.Name;
                    Resource.ReloadInterval = InnerResource.ReloadInterval;
                    Resource.ReloadState = InnerResource.ReloadState;
                }
                InnerConnection.Token = _authToken;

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

        #endregion

        #region Authorize

        /// <summary>
        /// Picks a helper by provider, tries the connection's token first and the session-wide
        /// token as fallback, caches a token that passes in the session, and shows the outcome on
        /// the button.
        /// </summary>
        private async Task AuthorizeAsync()
        {
            AuthorizeButton.Content = _authorizingText;
            AuthorizeButton.IsEnabled = false;

            // Stays null for any provider not listed below.
            ICloudHelper helper = null;
            var cloudSourceType = InnerResource.GetFileSourceType();
            switch (cloudSourceType)
            {
                case FileSourceType.Dropbox:
                    helper = new DropboxHelper();
                    break;
                case FileSourceType.OneDrive:
                case FileSourceType.SharePoint:
                    helper = new MicrosoftGraphHelper();
                    break;
                case FileSourceType.GoogleDrive:
                    helper = new GoogleHelper();
                    break;
            }

            _authToken = InnerConnection.Token;
            string cloudSessionToken = CloudSession.Instance.GetToken(cloudSourceType);
            // E.g. connection token empty and session token "S": "S" is tested once, and the
            // second test is skipped because the tokens are equal. If connection token "C" fails
            // and "S" differs, "S" is tested and adopted on success.
            if (_authToken.IsNotNullOrEmpty() || cloudSessionToken.IsNotNullOrEmpty())
            {
                _authToken = _authToken.IsNotNullOrEmpty() ? _authToken : cloudSessionToken;
                _isAuthorized = await helper.TestConnectionAsync(_authToken, CancellationToken.None);
                if (!_isAuthorized && _authToken != cloudSessionToken)
                {
                    _isAuthorized = await helper.TestConnectionAsync(cloudSessionToken, CancellationToken.None);
                    if (_isAuthorized)
                    {
                        // Re-read from the session after the await rather than reusing
                        // cloudSessionToken.
                        _authToken = CloudSession.Instance.GetToken(cloudSourceType);
                    }
                }

                if (_isAuthorized)
                {
                    // Caching the passing token lets later checks for this provider fall back to
                    // it.
                    CloudSession.Instance.SetToken(cloudSourceType, _authToken);
                }
            }
            else
            {
                _isAuthorized = false;
            }

            AuthorizeButton.Content = _isAuthorized ? _authorizedText : _notAuthorizedText;
            AuthorizeButton.IsEnabled = true;
        }

        private async void OnAuthorizeButtonClick(object sender, RoutedEventArgs e)
        {
            var fileSourceType = InnerResource.GetFileSourceType();
            // Google Drive uses its own sign-in dialog and a token exchange; the other providers
            // share one OAuth dialog.
            if (fileSourceType == FileSourceType.GoogleDrive)
            {
                var googleAuthDialog = new GoogleOAuthDialog
                {
                    Owner = this
                };
                if (googleAuthDialog.ShowDialog() == true)
                {
                    var googleConnection = new GoogleHelper();
                    try
                    {
                        // The session's Google value is treated as a refresh token and replaced
                        // with the returned access token, which AuthorizeAsync can then fall back
                        // to.
                        var newAccessToken = await googleConnection.GetAccessTokenFromRefreshToken(CloudSession.Instance.GoogleDriveToken, CancellationToken.None);
                        CloudSession.Instance.GoogleDriveToken = newAccessToken;
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.ShowError(this, ex);
                        // On failure no new check runs and the button keeps its previous label.
                        return;
                    }
                    _ = AuthorizeAsync();
                }
            }
            else
            {
                // OneDrive and SharePoint share the Microsoft dialog type; any unlisted provider
                // keeps the OneDrive default.
                AuthorisationDialogType authDialogType = AuthorisationDialogType.OneDrive;
                switch (fileSourceType)
                {
                    case FileSourceType.OneDrive:
                    case FileSourceType.SharePoint:
                        authDialogType = AuthorisationDialogType.OneDrive;
                        break;
                    case FileSourceType.Dropbox:
                        authDialogType = AuthorisationDialogType.Dropbox;
                        break;
                }

                var miscrosftGraphAuthdialog = new OAuthAuthorisationDialog(authDialogType);
                miscrosftGraphAuthdialog.Owner = this;
                if (miscrosftGraphAuthdialog.ShowDialog() == true)
                {
                    // The check runs again only when the sign-in dialog was confirmed.
                    _ = AuthorizeAsync();
                }
            }
        }

        #endregion
    }
}
