
/*
 * Lets the user edit, connect and store the hub connection held in the view model's user hub info,
 * and pushes the result to the main window and its package. When the window loads, it starts a
 * connection check and a version query without awaiting them. The check reads the stored
 * authentication data, asks the hub for its info, and may sync boxes and global connections from
 * the hub. The connect button validates the input and logs in with a user name and password unless
 * group-key mode is on. It then copies MQTT data from the hub's reply into the user hub info. OK
 * either saves that info through SaveHubConnection or, when not connected, clears the stored
 * files, while _lastAuthenticationResult carries the login tokens from connecting to saving.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditObdenixHubInfoDialog.xaml
    /// </summary>
    public partial class EditObdenixHubInfoDialog : ObdenixWindow
    {
        /// <summary>
        /// Filled from storage by CheckConnectionAsync, and rebuilt from the last login in
        /// SaveHubConnection just before it is written back.
        /// </summary>
        private DataModels.ObdenixHubAuthenticationInfo _authenticationInfo;
        /// <summary>
        /// Reply of the last user-name login made in ConnectToHubAsync. SaveHubConnection takes the
        /// tokens it writes from here. While it is set and a group key exists, the next connect
        /// skips authentication. It is reset at the start of each new login and on disconnect.
        /// </summary>
        private DataModels.ObdenixHubAuthenticationResponse _lastAuthenticationResult;

        /// <summary>
        /// The constructor assigns the DataContext, so this cast holds as long as nothing else
        /// replaces it.
        /// </summary>
        internal EditObdenixHubInfoDialogViewModel ViewModel => (EditObdenixHubInfoDialogViewModel)DataContext;

        /// <summary>
        /// The user info is what the dialog edits and connects with; the package info is what the
        /// visualization holds, and the two are compared to set CredentialsMatch.
        /// </summary>
        internal EditObdenixHubInfoDialog(DataModels.ObdenixHubInfo userHubServerInfo, DataModels.ObdenixHubInfo packageHubServerInfo)
        {
            InitializeComponent();
            DataContext = new EditObdenixHubInfoDialogViewModel(userHubServerInfo, packageHubServerInfo);
        }

        /// <summary>
        /// Both tasks are started and discarded, so they run side by side. Each returns at once
        /// when the view model is not connected.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ = CheckConnectionAsync();
            _ = GetHubVersionAsync();
        }

        /// <summary>
        ///  Overwrites the settings of the Obdenixhub in the visualisation.
        /// </summary>
        private void OnOverwriteButtonClick(object sender, RoutedEventArgs e)
        {
            // After confirmation, the package info is replaced by the result of Clone on the user
            // info, not by the same reference. CredentialsMatch is then set to true directly.
            if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoConfirmOverwriteDialog_YouAreAboutToOverwriteTheObdenixHubCredentialsOfThisVisual")))
            {
                ViewModel.PackageObdenixHubInfo = (DataModels.ObdenixHubInfo)ViewModel.UserObdenixHubInfo.Clone();
                // Raised explicitly so that bindings on PackageObdenixHubInfo pick up the new
                // object.
                ViewModel.RaisePropertyChanged(nameof(ViewModel.PackageObdenixHubInfo));
                ViewModel.CredentialsMatch = true;

                // A transfer is offered only when the transfer lists are visible and there is
                // something to move. SaveHubConnection runs first because OnTransferToHubClick
                // reads the URL and key from the main window's package, which SaveHubConnection
                // sets.
                if (ViewModel.IsTransferHubListsVisible && TransferToHubDialog.HasTransferableItems())
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferDataToNewHub")))
                    {
                        SaveHubConnection();
                        OnTransferToHubClick(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the link's absolute URI to the process helper and marks the event handled, so the
        /// hyperlink does not navigate on its own.
        /// </summary>
        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Obdenix.Common.Helpers.ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Saves the changes and if the user is connected to the hub the hub info will also be part of the stored package.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // When not connected, OK only offers to remove the stored connection. If the user
            // declines, the method returns without setting DialogResult, so the dialog stays open.
            if (!ViewModel.IsConnected)
            {
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_ObdenixHubIsNotConnected_DoYouWantToRemoveTheConnection_")))
                {
                    // Both stored files are cleared and the main window gets an empty hub info
                    // before the synced boxes and connections are dropped.
                    ObdenixHUBHelper.ClearHubInfo("HUBInfo.pbcx");
                    ObdenixHUBHelper.ClearHubInfo("HUBAuthenticationInfo.pbcx");
                    MainWindow.Current.ViewModel.ObdenixHubInfo = new DataModels.ObdenixHubInfo();
                    ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Failed;

                    RemoveSyncedBoxes();
                    RemoveSyncedConnections();

                    // A second confirmation decides whether the package's hub info is reset too.
                    // Without it, the visualization keeps its previous hub info.
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_ShouldTheconnectionAlsoBeRemovedFromTheVisualization")))
                    {
                        MainWindow.Current.ViewModel.Package.ObdenixHubInfo = new DataModels.ObdenixHubInfo();
                    }
                    DialogResult = true;
                }
                return;
            }

            // Prompts only when both the current and the new group key exist and differ. For
            // example, old "A" and new "B": confirming removes the synced boxes, and cancelling
            // returns with the dialog still open. If either key is null, no prompt appears and the
            // save goes ahead.
            if (MainWindow.Current.ViewModel.ObdenixHubInfo?.UserGroupKey != null)
            {
                if (ViewModel.UserObdenixHubInfo?.UserGroupKey != null)
                {
                    if (MainWindow.Current.ViewModel.ObdenixHubInfo?.UserGroupKey?.Equals(ViewModel.UserObdenixHubInfo?.UserGroupKey) != true)
                    {
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TheHubConnectionChangedConfirm")))
                        {
                            RemoveSyncedBoxes();
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            // Reached when connected and no key change was refused; the hub info is stored before
            // the dialog closes.
            SaveHubConnection();
            DialogResult = true;
        }

        /// <summary>
        /// Writes the user info to HUBInfo.pbcx. In user-name mode it also writes an authentication
        /// record built from the last login; in group-key mode it clears the stored authentication
        /// file. Finally it pushes the package and user info to the main window.
        /// </summary>
        private void SaveHubConnection()
        {
            this.TryRun(async () =>
            {
                ObdenixHUBHelper.SaveObdenixHUBInfo(ViewModel.UserObdenixHubInfo, "HUBInfo.pbcx");
                if (!ViewModel.IsGroupKeyHubAuthentication)
                {
                    // With no login reply stored, nothing is written here, so an earlier
                    // authentication file is left as it was.
                    if (_lastAuthenticationResult != null)
                    {
                        // Looks up the organization by user group key among those offered by the
                        // last login. When there is no match, for example after a single-group
                        // login where Organizations stays null, the view model's organization name
                        // and id are used instead.
                        var organization = ViewModel.Organizations?.FirstOrDefault(ug => ug.UserGroupKey == ViewModel.UserObdenixHubInfo.UserGroupKey);
                        _authenticationInfo = new DataModels.ObdenixHubAuthenticationInfo
                        {
                            UserName = ViewModel.HubUserName,
                            Password = ViewModel.HubUserPassword,
                            OrganizationName = organization?.OrganizationName ?? ViewModel.HubUserOrganizationName,
                            OrganizationId = organization?.OrganizationId ?? ViewModel.HubUserOrganizationId,
                            AccessToken = _lastAuthenticationResult.Authentication.AccessToken,
                            ValidUntil = _lastAuthenticationResult.Authentication.ValidUntil,
                            RefreshToken = _lastAuthenticationResult.Authentication.RefreshToken,
                            RefreshTokenValidUntil = _lastAuthenticationResult.Authentication.RefreshTokenValidUntil,
                        };

                        ObdenixHUBHelper.SaveObdenixHubAuthenticationInfo(_authenticationInfo);
                    }
                }
                else
                {
                    ObdenixHUBHelper.ClearHubInfo("HUBAuthenticationInfo.pbcx");
                }
                // The package receives the dialog's package info, while the main window's own
                // setting receives the user info.
                MainWindow.Current.ViewModel.Package.ObdenixHubInfo = ViewModel.PackageObdenixHubInfo;
                MainWindow.Current.ViewModel.ObdenixHubInfo = ViewModel.UserObdenixHubInfo;

                // When EqualsOrEmpty reports a match, the package gets a fresh clone of the user
                // info. The main window then rechecks its hub connection without this method
                // awaiting it.
                if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.EqualsOrEmpty(ViewModel.UserObdenixHubInfo))
                {
                    MainWindow.Current.ViewModel.Package.ObdenixHubInfo = (DataModels.ObdenixHubInfo)ViewModel.UserObdenixHubInfo.Clone();
                    MainWindow.Current.CheckHubConnectionAsync();
                }
            });
        }

        /// <summary>
        /// Closes with a false result; TryRun wraps the assignment.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        /// <summary>
        /// Behaves the same as HyperlinkRequestNavigate.
        /// </summary>
        private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Obdenix.Common.Helpers.ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Runs only when connected. The URL and key are read on the UI thread before the work
        /// moves to the thread pool. Any reply is written back through the dispatcher; a null reply
        /// or any exception sets Version to null. ConfigureAwait(true) resumes on the caller's
        /// context after the work finishes.
        /// </summary>
        private async Task GetHubVersionAsync()
        {
            if (ViewModel.IsConnected)
            {
                var url = ViewModel.UserObdenixHubInfo.HubUrl;
                var ukey = ViewModel.UserObdenixHubInfo.UserGroupKey;

                await Task.Run(async () =>
                {
                    try
                    {
                        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                        var connectionResult = await ObdenixHUBHelper.GetHubVersionAsync(url, ukey, cancellationTokenSource.Token);
                        if (connectionResult != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ViewModel.Version = connectionResult;
                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ViewModel.Version = null;
                            });
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ViewModel.Version = null;
                        });
                    }
                }).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Connected with the obdenix hub to check if a connection is possible.
        /// </summary>
        private async Task CheckConnectionAsync()
        {
            // Skipped when not connected, and also when the state is already Connected or
            // Synchronized, so repeated calls do not query the hub again.
            if (!ViewModel.IsConnected)
            {
                return;
            }

            if (ViewModel.IsConnectionActive == EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Connected ||
                ViewModel.IsConnectionActive == EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Synchronized)
            {
                return;
            }

            _authenticationInfo = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo();
            // Group-key mode applies when nothing is stored or the stored user name is blank. For
            // example, a stored record with user name "" gives IsNotNullOrWhiteSpace false, so the
            // mode is true.
            ViewModel.IsGroupKeyHubAuthentication = _authenticationInfo == null || !_authenticationInfo.UserName.IsNotNullOrWhiteSpace();
            ViewModel.HubUserName = _authenticationInfo?.UserName;
            ViewModel.HubUserPassword = _authenticationInfo?.Password;
            ViewModel.HubUserOrganizationName = _authenticationInfo?.OrganizationName;
            ViewModel.HubUserOrganizationId = _authenticationInfo?.OrganizationId;

            var url = ViewModel.UserObdenixHubInfo.HubUrl;
            var userGroupKey = ViewModel.UserObdenixHubInfo.UserGroupKey;
            // Loading is shown until the hub answers or the run faults.
            ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Loading;

            // The main window owns the progress run. The state is set on the UI thread to Failed
            // for a null reply and Connected otherwise. The sync call is neither forced nor
            // allowed to rethrow, so it only syncs when AutoSynchronize is on.
            var loadingBoxesResult = await TaskRunner.RunAsync(MainWindow.Current, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_ConnectingToObdenixHub_"),
                async (progress, cancellationToken) =>
            {
                DataModels.ObdenixHubInfoResponse connectionResult;
                connectionResult = await ObdenixHUBHelper.GetHubInfoAsync(url, userGroupKey, cancellationToken);
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    ViewModel.IsConnectionActive = connectionResult == null ? EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Failed : EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Connected;
                    await SyncBoxesAndConnectionFromHubAsync(false, false).ConfigureAwait(true);
                });
            });
            // A faulted run, such as one where the hub request threw, overrides the state with
            // Failed.
            if (loadingBoxesResult.IsFaulted)
            {
                ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Failed;
                return;
            }
        }

        /// <summary>
        /// Connects to the obdenix hub and writes all informations into the ViewModel.PackageObdenixHubInfo object.
        /// </summary>
        private async void OnConnectButtonClick(object sender, RoutedEventArgs e)
        {
            // ConnectToHubAsync returns false after any message it shows: a validation failure, a
            // required organization choice, login errors or a failed connection. In those cases
            // the state is left untouched.
            try
            {
                if (!await ConnectToHubAsync(ViewModel.UserObdenixHubInfo.HubUrl, ViewModel.UserObdenixHubInfo.UserGroupKey, ViewModel.HubUserName, ViewModel.HubUserPassword))
                {
                    return;
                }
                // A value in DialogResult means the dialog was closed during the await, so the
                // view model is no longer updated.
                if (DialogResult.HasValue)
                {
                    return;
                }
                ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Connected;

                // CredentialsMatch tells whether the package info agrees with the freshly
                // connected user info.
                if (ViewModel.PackageObdenixHubInfo.EqualsOrEmpty(ViewModel.UserObdenixHubInfo))
                {
                    ViewModel.CredentialsMatch = true;
                }
                else
                {
                    ViewModel.CredentialsMatch = false;
                }

                // The version is queried only after IsConnected has been set by ConnectToHubAsync.
                await GetHubVersionAsync();
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, exception);
            }
        }

        /// <summary>
        /// Checks input in a fixed order: first the URL, then either the group key in group-key
        /// mode or the user name and password otherwise. Each failure shows its own message and
        /// returns false before any network call.
        /// </summary>
        private async Task<bool> ConnectToHubAsync(string url, string userGroupKey, string userName, string password)
        {
            try
            {
                if (url.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_HubUrlIsRequired"));
                    return false;
                }

                if (ViewModel.IsGroupKeyHubAuthentication)
                {
                    if (userGroupKey.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_HubGroupKeyIsRequired"));
                        return false;
                    }
                }
                else
                {
                    if (userName.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_UserNameIsRequired"));
                        return false;
                    }

                    if (password.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_PasswordIsRequired"));
                        return false;
                    }
                }

                // These locals are filled inside the background lambda and read after the await,
                // which is how its results reach the UI code below.
                DataModels.ObdenixHubInfoResponse connectionResult = null;
                DataModels.ObdenixHubAuthenticationResponse authenticationResult = null;
                List<EditObdenixHubInfoDialogViewModel.Organization> organizations = null;
                DataModels.ObdenixHubLoginUserGroupResponse userGroup = null;
                // The mode is captured before the run, so the lambda works with the value from
                // when the connect started.
                var isGroupKeyHubAuthentication = ViewModel.IsGroupKeyHubAuthentication;

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_ConnectingToObdenixHub_"), async (cancellationToken) =>
                {
                    // A login is needed when no group key is given, or in user-name mode with no
                    // earlier login reply. For example, the first connect in user-name mode logs
                    // in; a second connect after choosing an organization, with the key set and
                    // the reply kept, goes straight to the hub info request.
                    if (userGroupKey.IsNullOrWhiteSpace() || (_lastAuthenticationResult == null && !isGroupKeyHubAuthentication))
                    {
                        _lastAuthenticationResult = null;
                        authenticationResult = await ObdenixHUBHelper.AuthenticateWithHubAsync(userName, password, url, cancellationToken);
                        // More than one user group yields an organization list, one entry per
                        // distinct key. For example, keys K1, K1, K2 give two organizations. The
                        // login reply is kept, and the lambda returns before any hub info request.
                        if (authenticationResult.Authentication.UserGroups.Count > 1)
                        {
                            organizations = authenticationResult.Authentication.UserGroups.GroupBy(ug => ug.UserGroupKey).Select(ug => new EditObdenixHubInfoDialogViewModel.Organization()
                            {
                                OrganizationId = ug.First().OrganizationId,
                                OrganizationName = ug.First().OrganizationName,
                                UserGroupKey = ug.First().UserGroupKey
                            }).ToList();
                            _lastAuthenticationResult = authenticationResult;
                            return;
                        }
                        // With a single group, its key replaces the local userGroupKey. It is then
                        // used for the hub request and later stored in the user info.
                        userGroup = authenticationResult.Authentication.UserGroups.First();
                        userGroupKey = userGroup?.UserGroupKey;
                        _lastAuthenticationResult = authenticationResult;
                    }
                    connectionResult = await ObdenixHUBHelper.GetHubInfoAsync(url, userGroupKey, cancellationToken);
                    if (connectionResult == null)
                    {
                        // Turning a null reply into an exception makes the run report an error,
                        // which the check below turns into a connection message.
                        throw new Exception(ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished"));
                    }

                }).ConfigureAwait(true);

                if (result.IsCanceled)
                {
                    return true;
                }

                // The earlier organization name and id are cleared and the list is published.
                // Returning false leaves the connect unfinished until the user picks an
                // organization and connects again.
                if (organizations != null)
                {
                    ViewModel.HubUserOrganizationName = null;
                    ViewModel.HubUserOrganizationId = null;
                    ViewModel.Organizations = organizations;
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_MultipleOrganizationsSelect"));
                    return false;
                }

                // Login errors are shown joined with ", ", but only when the error list actually
                // has entries.
                if (authenticationResult != null && authenticationResult.HasErrors)
                {
                    if (authenticationResult.Errors != null && authenticationResult.Errors.Count > 0)
                    {
                        MessageBoxHelper.ShowError(this, String.Join(", ", authenticationResult.Errors));
                        return false;
                    }
                }
                // Clearing the MQTT server and port makes UserObdenixHubMqttEnabled report false
                // after a failed attempt.
                if (result.Error != null || connectionResult == null)
                {
                    ViewModel.UserObdenixHubInfo.MQTTServer = null;
                    ViewModel.UserObdenixHubInfo.MQTTServerPort = 0;
                    ViewModel.RaisePropertyChanged(nameof(ViewModel.UserObdenixHubMqttEnabled));
                    // An unauthorized reply is recognized from the inner exception of the run's
                    // error and gets its own message instead of the general one.
                    if (result.Error?.InnerException is Designer.RestClient.UnauthorizedRequestException)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_AuthorizationFailed"));
                        return false;
                    }

                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished"));
                    return false;
                }

                // The callback fills the user info from the hub reply. MQTT server, port and
                // secure flag are copied when MQTT runs on the hub or the hub is a cloud hub, and
                // are cleared otherwise.
                result.Handle(() =>
                {
                    if (connectionResult != null)
                    {
                        if (connectionResult.IsMQTTRunning || ViewModel.UserObdenixHubInfo.IsCloudHub)
                        {
                            ViewModel.UserObdenixHubInfo.MQTTServer = connectionResult.MQTTServer;
                            ViewModel.UserObdenixHubInfo.MQTTServerPort = connectionResult.MQTTServerPort;
                            ViewModel.UserObdenixHubInfo.IsMQTTSecureChannel = connectionResult.IsMQTTSecureChannel;
                        }
                        else
                        {
                            ViewModel.UserObdenixHubInfo.MQTTServer = null;
                            ViewModel.UserObdenixHubInfo.MQTTServerPort = 0;
                            ViewModel.UserObdenixHubInfo.IsMQTTSecureChannel = false;
                        }

                        ViewModel.IsConnected = true;

                        // The key stored here is the one from the login when a single group was
                        // found; otherwise it is the key the user entered.
                        ViewModel.UserObdenixHubInfo.UserGroupKey = userGroupKey;
                        // userGroup is null when the login was skipped, so the organization name
                        // and id become null in that path.
                        ViewModel.HubUserOrganizationName = userGroup?.OrganizationName;
                        ViewModel.HubUserOrganizationId = userGroup?.OrganizationId;

                        ViewModel.RaisePropertyChanged(nameof(ViewModel.UserObdenixHubMqttEnabled));
                    }
                });

                return true;
            }
            catch (Exception exception)
            {
                // Unexpected failures, for example in validation helpers or dialog calls, end here
                // with the general message and false.
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished", exception));
                return false;
            }
        }

        /// <summary>
        /// Removes the connection settings.
        /// </summary>
        private void OnDisconnectButtonClick(object sender, RoutedEventArgs e)
        {
            // Only view model state is reset here; no stored file changes. OK later sees
            // IsConnected as false and offers to remove the stored connection.
            ViewModel.IsConnected = false;
            ViewModel.UserObdenixHubInfo.MQTTServer = null;
            ViewModel.UserObdenixHubInfo.MQTTServerPort = 0;
            ViewModel.UserObdenixHubInfo.IsMQTTSecureChannel = false;
            _lastAuthenticationResult = null;
            ViewModel.Organizations = null;
            ViewModel.HubUserOrganizationName = null;
            ViewModel.HubUserOrganizationId = null;
            // In user-name mode the group key came from the login, so it is dropped. A group key
            // typed in group-key mode stays.
            if (!ViewModel.IsGroupKeyHubAuthentication)
            {
                ViewModel.UserObdenixHubInfo.UserGroupKey = null;
            }
            ViewModel.RaisePropertyChanged(nameof(ViewModel.UserObdenixHubMqttEnabled));
        }

        /// <summary>
        /// Opens the web interface of the obdenix hub.
        /// </summary>
        private void OnOpenObdenixHubClick(object sender, RoutedEventArgs e)
        {
            Obdenix.Common.Helpers.ProcessHelper.OpenPath(ViewModel.UserObdenixHubInfo.HubUrl);
        }

        /// <summary>
        /// Runs after the check box has changed. Unchecking asks before removing synced boxes and
        /// connections; declining puts AutoSynchronize back to true. Checking asks before allowing
        /// hub data to overwrite local data; declining puts it back to false.
        /// </summary>
        private async void OnAutoSyncCheckBoxClicked(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                if (!(sender is CheckBox checkBox))
                    return;
                if (checkBox.IsChecked == false)
                {
                    if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_AllTheSynchronizedInformationWillBeRemovedAreYouSureToContinue")))
                    {
                        args.Handled = true;
                        ViewModel.UserObdenixHubInfo.AutoSynchronize = true;
                        return;
                    }

                    RemoveSyncedBoxes();
                    RemoveSyncedConnections();
                }
                else
                {
                    if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_ObdenixBoxAndSharedConnectionInformationMayBeOverwrittenByObdenixHubContinue")))
                    {
                        args.Handled = true;
                        ViewModel.UserObdenixHubInfo.AutoSynchronize = false;
                        return;
                    }

                    // Not forced, so the sync runs only if AutoSynchronize is set at this point.
                    // Errors are rethrown into TryRunAsync.
                    await SyncBoxesAndConnectionFromHubAsync(false).ConfigureAwait(true);
                }
            });
        }

        /// <summary>
        /// Forced, so it runs even when AutoSynchronize is off. Errors reach TryRunAsync because
        /// throwErrors keeps its default of true.
        /// </summary>
        private async void OnSyncBoxesAndConnectionsFromHubClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                await SyncBoxesAndConnectionFromHubAsync(true).ConfigureAwait(true);
            });
        }

        /// <summary>
        /// Syncs boxes first, then global connections. If either returns false, the state becomes
        /// Unsynchronized and the rest is skipped; if both succeed, it becomes Synchronized. An
        /// exception also sets Unsynchronized and is rethrown only when throwErrors is true.
        /// </summary>
        private async Task SyncBoxesAndConnectionFromHubAsync(bool force = false, bool throwErrors = true)
        {
            if (!force && !ViewModel.UserObdenixHubInfo.AutoSynchronize)
            {
                return;
            }

            try
            {
                var hubUrl = ViewModel.UserObdenixHubInfo.HubUrl;
                var groupKey = ViewModel.UserObdenixHubInfo.UserGroupKey;
                var isCloudHub = ViewModel.UserObdenixHubInfo.IsCloudHub;

                // AutoSynchronize is passed as autoSync, which skips the prompt about overwriting
                // changed boxes.
                var res = await SyncBoxesFromHubAsync(hubUrl, groupKey, isCloudHub, ViewModel.UserObdenixHubInfo.AutoSynchronize).ConfigureAwait(true);

                if (!res)
                {
                    ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Unsynchronized;
                    return;
                }


                res = await SyncGlobalConnectionsFromHubAsync(hubUrl, groupKey).ConfigureAwait(true);

                if (!res)
                {
                    ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Unsynchronized;
                    return;
                }

                ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Synchronized;
            }
            catch
            {
                ViewModel.IsConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Unsynchronized;
                if (throwErrors)
                {
                    throw;
                }
                return;
            }

        }


        /// <summary>
        /// Loads the group's boxes from the hub and merges them into the devices saved in user
        /// data, then reports whether loading succeeded.
        /// </summary>
        private async Task<bool> SyncBoxesFromHubAsync(string hubUrl, string groupKey, bool isCloudHub, bool autoSync = false)
        {
            List<ObdenixDevice> devices = null;

            var loadingBoxesResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_ObdenixBoxesAreLoadedFromTheObdenixHub_"),
            async (progress, cancellationToken) =>
            {
                devices = await ObdenixHUBHelper.GetObdenixHUBBoxesByGroupKeyAsync(hubUrl, groupKey, isCloudHub, cancellationToken);
            }).ConfigureAwait(true);

            var savedDevices = ObdenixDeviceCollection.CreateFromUserData();

            // A box counts as changed when a saved device has the same BoxId but a different
            // Username, both compared case-insensitively. For example, saved "box1" with "u1"
            // against hub "BOX1" with "u2" is listed, while the same user name is not. A failed
            // load gives an empty list.
            var newOrUpdatedDevices = devices == null ? new List<Obdenix.Designer.Core.ObdenixDevice>() : devices.Where(
                device => savedDevices.Any(newDevice =>
                {
                    return newDevice.BoxId.Equals(device.BoxId, StringComparison.InvariantCultureIgnoreCase) &&
                    !newDevice.Username.Equals(device.Username, StringComparison.InvariantCultureIgnoreCase);
                })
                ).ToList();

            var devicesNames = string.Join(",", newOrUpdatedDevices.Select(device => device.Name));
            // Overwriting is allowed when nothing changed, when auto sync is on, or when the user
            // confirms the listed box names.
            var overwriteDevices = !newOrUpdatedDevices.Any() || autoSync || MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouWantToOverride_0_Boxes_", devicesNames));

            // Synchronization runs before the load error is checked, so a failed load still passes
            // the null devices on. The device file is saved only when SynchronizeDevices reports a
            // change.
            var syncChangedDevices = await ObdenixHUBHelper.SynchronizeDevices(devices, savedDevices, overwriteDevices).ConfigureAwait(true);

            if (syncChangedDevices)
            {
                savedDevices.Save();
            }

            // An HTTP failure gets the no-connection message and false. Any other error is left to
            // Handle, whose return value decides the result.
            if (loadingBoxesResult.Error != null)
            {
                if (loadingBoxesResult.Error?.InnerException is HttpRequestException)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_NoConnectionCouldBeEstablished", loadingBoxesResult.Error?.InnerException));
                    return false;
                }
            }

            if (!loadingBoxesResult.Handle())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the saved devices, drops every device marked as hub-synchronized, and writes the
        /// rest back.
        /// </summary>
        private void RemoveSyncedBoxes()
        {
            var savedDevices = ObdenixDeviceCollection.CreateFromUserData();
            savedDevices.RemoveAll(d => d.IsHubSynchronized);
            savedDevices.Save();
        }

        /// <summary>
        /// Does nothing and returns true when no global connections file exists. When the file
        /// exists but the credential key is missing, it shows a message and returns false.
        /// </summary>
        private async Task<bool> SyncGlobalConnectionsFromHubAsync(string hubUrl, string groupKey)
        {
            if (ConnectionManagerHelper.GlobalConnectionsFilesExists())
            {
                if (MainWindow.Current.ViewModel.GlobalCredentialKey != null)
                {
                    byte[] innerDesignerPassword = MainWindow.Current.ViewModel.GlobalCredentialKey;
                    ConnectionManager.ConnectionInfoCollection newDevicePackageConnections = null;
                    var currentPackageConnections = MainWindow.Current?.ViewModel?.Package?.Connections;
                    var loadedFromHubConnnections = new ConnectionManager.ConnectionInfoCollection();

                    var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_LoadingConnectionsFromTheHub_"), async (progress, cancellationToken) =>
                    {
                        // Trailing slashes are trimmed first, so a base URL ending in '/' still
                        // gives exactly one slash before "api".
                        var hubConnections = await ObdenixHUBHelper.GetConnectionsAsync(hubUrl.TrimEnd('/') + "/api/ConnectionManager/GetConnections", groupKey, cancellationToken).ConfigureAwait(false);
                        foreach (var connection in hubConnections)
                        {
                            loadedFromHubConnnections.Add(connection.GetConnectionInfo());
                        }
                    }).ConfigureAwait(true);
                    

                    if (result.Handle())
                    {
                        // The local copy of the hub connections is read with the credential key
                        // once the run has been handled successfully.
                        var globalDesignerConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(innerDesignerPassword, "HUBLocalCon.pbcx");

                        foreach (var con in loadedFromHubConnnections)
                        {
                            globalDesignerConnections.AddOrUpdateConnection(con);
                        }

                        // After merging, entries that are not on the hub are removed, so the local
                        // file mirrors the hub. For example, local ids {1,2} and hub ids {2,3} end
                        // up as {2,3}.
                        globalDesignerConnections.RemoveAll(p => !loadedFromHubConnnections.ContainsId(p.Id));

                        // The package's connections are cloned, or a new empty collection is used,
                        // and CleanUnreferenced is applied before hub versions are merged in.
                        newDevicePackageConnections = currentPackageConnections?.Clone() as ConnectionManager.ConnectionInfoCollection ?? new Obdenix.Designer.ConnectionManager.ConnectionInfoCollection();
                        newDevicePackageConnections.CleanUnreferenced();

                        if (newDevicePackageConnections != null && loadedFromHubConnnections.Count > 0)
                        {
                            // Only connections already in the package are replaced by their hub
                            // version. For example, package {2,5} with hub {2,3} takes the hub's
                            // 2, keeps 5 and does not add 3. The replacements are applied after
                            // the loop, so the collection being iterated is not changed during the
                            // foreach.
                            var replacedConnections = new List<ConnectionManager.ConnectionInfo>();

                            foreach (var con in newDevicePackageConnections)
                            {
                                if (loadedFromHubConnnections.ContainsId(con.Id))
                                {
                                    replacedConnections.Add(loadedFromHubConnnections[con.Id]);
                                }
                            }

                            foreach (var con in replacedConnections)
                            {
                                newDevicePackageConnections.AddOrUpdateConnection(con);
                            }
                        }

                        // The merged file is written back even when nothing changed. The package
                        // then takes the rebuilt collection.
                        ConnectionManagerHelper.SaveDesignerGlobalConnections(globalDesignerConnections, innerDesignerPassword, "HUBLocalCon.pbcx");

                        if(newDevicePackageConnections != null)
                        {
                            MainWindow.Current.ViewModel.Package.Connections = newDevicePackageConnections;
                        }
                    }

                    // A fault, or a cancel not made by the user, reports failure. A user cancel
                    // still counts as success.
                    if (result.IsFaulted || (result.IsCanceled && !result.IsUserCanceled))
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TheConnectionsPasswordIsNotSet_PleaseOpenThe_ConnectionsMana"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the hub-synchronized entries from the local connections file, but only when that
        /// file exists and a credential key is set; otherwise nothing happens.
        /// </summary>
        private void RemoveSyncedConnections()
        {
            if (ConnectionManagerHelper.GlobalConnectionsFilesExists() && MainWindow.Current.ViewModel.GlobalCredentialKey != null)
            {
                var key = MainWindow.Current.ViewModel.GlobalCredentialKey;
                var designerGlobalConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(key, "HUBLocalCon.pbcx");

                designerGlobalConnections.RemoveAll(c => c.IsHubSynchronized);
                ConnectionManagerHelper.SaveDesignerGlobalConnections(designerGlobalConnections, key, "HUBLocalCon.pbcx");
            }
        }

        /// <summary>
        /// Uses the package's hub info, which SaveHubConnection sets. Nothing happens without a hub
        /// URL. The transfer dialog is modal and owned by this window.
        /// </summary>
        private void OnTransferToHubClick(object sender, RoutedEventArgs e)
        {
            var hubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;
            if (hubInfo == null || hubInfo.HubUrl.IsNullOrEmpty())
                return;

            var dialog = new TransferToHubDialog
            {
                Owner = this
            };
            dialog.SetHubParameters(hubInfo.HubUrl, hubInfo.UserGroupKey);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Any selection change clears the organization list and the login data. In user-name mode,
        /// the next connect fails validation until a user name and password are entered again.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.Organizations = null;
            ViewModel.HubUserName = null;
            ViewModel.HubUserPassword = null;
            ViewModel.HubUserOrganizationName = null;
            ViewModel.HubUserOrganizationId = null;
        }
    }
}
