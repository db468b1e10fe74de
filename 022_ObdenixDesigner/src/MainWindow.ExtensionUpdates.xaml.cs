/*
 * Compares the extension catalog of the old extensions folder with the catalog of the current
 * folder. Each extension that is missing from the current one and still appears in the GitHub
 * extension list is downloaded again. All work runs inside one TaskRunner.RunAsync call in stages:
 * internet check, list download, comparison, then either a final message or the upgrades. Each
 * stage's start time is passed to DelayUntilRemainTimeElapsedAsync before the next stage begins. A
 * marker file named "checked" is written to the extensions folder in three cases: no extension is
 * missing, the user declines the prompt, or every upgrade succeeds and each missing extension was
 * found on GitHub. Results are shown as text in the progress window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        private async void OnCheckForExtensionUpdates(object sender, RoutedEventArgs e)
        {
            // The extensions installed in the old folder are compared with those in the current
            // one, as the start-up migration in MainWindow.WindowLoaded.xaml.cs reads them.
            var extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();
            // A null catalog becomes an empty array. The comparison loop then finds nothing to
            // upgrade, and the branch that writes the marker runs.
            var installedExtensionsOld = new ExtensionCatalog(FolderHelper.GetExtensionsOldFolderPath()).ReadExtensionsFromFile()
                                         ?? Array.Empty<ExtensionCatalogEntry>();
            var failed = false;
            await TaskRunner.RunAsync(
                this,
                ResourcesHelper.GetValue("MainWindow_CheckingForExtensionUpdates"),
                async (progress, cancellationToken) =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // check for internet connection
                    var stardDateTime = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_CheckingInternetConnection"));
                    // Without a connection the lambda returns after hiding progress and warning,
                    // and no marker file is written.
                    if (!await InternetCheckerHelper.IsInternetAvailableAsync(null, true))
                    {
                        progress.Hide();
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_InternetConnectionRequiredForExtensionUpdate"));
                        failed = true;
                        return;
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    await TaskRunner.DelayUntilRemainTimeElapsedAsync(stardDateTime);

                    // load extensions from GitHub and extensions folder
                    stardDateTime = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_DownloadingListOfAvailableNewExtensions"));
                    var gitHubExtensions = await GitHubExtensionHelper.DownloadExtensionListAsync(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await TaskRunner.DelayUntilRemainTimeElapsedAsync(stardDateTime);

                    stardDateTime = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_CheckingTheOldExtensions"));
                    var extensionsCatalog = new ExtensionCatalog(extensionsFolderPath);
                    var extensionsNew = extensionsCatalog.ReadExtensionsFromFile();

                    var extensionsToUpgrade = new List<string>();
                    var extensionsForUpdate = new List<string>();
                    var extensionsNoUpdates = new List<string>();

                    cancellationToken.ThrowIfCancellationRequested();

                    // check which extension needs an update
                    foreach (var oldExtension in installedExtensionsOld)
                    {
                        // if old extension is not in the new local extensions file it needs an upgrade
                        if (!extensionsNew.Any(e => e.ID == oldExtension.ID))
                            extensionsToUpgrade.Add(oldExtension.ID);
                    }

                    // check for update for each to upgrade extension
                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var extensionID in extensionsToUpgrade)
                    {
                        // The GitHub spelling of the id is stored, not the local one. A local
                        // "myExt" matched by a GitHub "MyExt" is therefore added as "MyExt".
                        var gitHubExtensionId = gitHubExtensions
                            .FirstOrDefault(e =>
                                e.Id != null &&
                                e.Id.Equals(extensionID, StringComparison.OrdinalIgnoreCase))?.Id;
                        if (gitHubExtensionId != null)
                            extensionsForUpdate.Add(gitHubExtensionId);
                        else
                            extensionsNoUpdates.Add(extensionID);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    string message = string.Empty;
                    // Every missing id lands in exactly one of the two lists, which leaves three
                    // outcomes. With old {A,B}, new {A} and B on GitHub, message stays empty and
                    // the upgrade branch runs. If B is not on GitHub, the confirmation branch runs
                    // instead. If nothing is missing, the marker is written.
                    if (extensionsToUpgrade.Count == 0)
                    {
                        FolderHelper.CreateCheckedFile(extensionsFolderPath, "checked");
                        message = ResourcesHelper.GetValue("MainWindow_NoExtensionsNeedUpdate");
                    }
                    else if (extensionsForUpdate.Count == 0 && extensionsNoUpdates.Count > 0)
                    {
                        progress.Hide();
                        // The progress window is hidden while the dialog is open and shown again
                        // afterwards. Answering yes leaves the marker unwritten, and answering no
                        // writes it.
                        var yes = MessageBoxHelper.Confirm(this, 
                            ResourcesHelper.GetValue("MainWindow_NothingToUpdateButOldExtensionsNeedUpdate_Ask"),
                            ResourcesHelper.GetValue("MainWindow_ResetStoredVariables"));
                        progress.Show();

                        if (yes)
                        {
                            message = ResourcesHelper.GetValue("MainWindow_NothingToUpdateButOldExtensionsNeedUpdate") +
                                      Environment.NewLine +
                                      ResourcesHelper.GetValue("MainWindow_NothingToUpdateButOldExtensionsNeedUpdate_NextTime");
                        }
                        else
                        {
                            FolderHelper.CreateCheckedFile(extensionsFolderPath, "checked");
                            message = ResourcesHelper.GetValue("MainWindow_NothingToUpdateButOldExtensionsNeedUpdate");
                        }
                    }

                    await TaskRunner.DelayUntilRemainTimeElapsedAsync(stardDateTime);

                    stardDateTime = DateTime.Now;
                    if (message.IsNotNullOrEmpty())
                    {
                        // no update can be done because
                        // 0. no extensions need an update (all are current)
                        // 1. extensions needs a update
                        // but none of these can be updated because they are not available anymore on GitHub
                        progress.Report(message);
                        await progress.DoneAsync(10000);
                    }
                    else
                    {
                        // download each extension for update
                        var upgraded = new List<string>();
                        var failedToUpgrade = new List<string>();
                        if (extensionsForUpdate.Count > 0)
                        {
                            // upgrade now
                            foreach (var extensionID in extensionsForUpdate)
                            {
                                // Cancellation is checked before each extension, so a cancel stops
                                // the loop between downloads.
                                cancellationToken.ThrowIfCancellationRequested();
                                // The entry is looked up again with the same case-insensitive
                                // match to get its name and download URL.
                                var gitHubExtension = gitHubExtensions
                                    .FirstOrDefault(e =>
                                        e.Id != null &&
                                        e.Id.Equals(extensionID, StringComparison.OrdinalIgnoreCase));
                                if (gitHubExtension == null)
                                    LogHelper.Error(ResourcesHelper.GetValue("MainWindow_GitHubExtensionWithID_0_NotFound", extensionID));
                                else
                                {
                                    progress.Report(ResourcesHelper.GetValue("MainWindow_UpgradingExtension_0_", gitHubExtension.Name ?? gitHubExtension.Id));
                                    try
                                    {
                                        // A false result and any exception both count as a failure
                                        // without stopping the loop. An OperationCanceledException
                                        // from the download is also caught here, and the loop then
                                        // stops at the cancellation check of the next iteration.
                                        var success = 
                                            await GitHubExtensionHelper.UpgradeExtensionAsync(
                                                gitHubExtension.Id, 
                                                gitHubExtension.DownloadUrl, 
                                                cancellationToken);
                                        if (success)
                                            upgraded.Add(gitHubExtension.Id);
                                        else
                                            failedToUpgrade.Add(gitHubExtension.Id);
                                    }
                                    catch (MessageException ex)
                                    {
                                        // For MessageException only its text goes into the log
                                        // entry; other exceptions are logged with the exception
                                        // object.
                                        failedToUpgrade.Add(gitHubExtension.Id);
                                        LogHelper.Error(ResourcesHelper.GetValue(
                                            "MainWindow_FailedToUpgradeExtension_0_FromURL_1_Error_2_", 
                                            gitHubExtension.Name ?? gitHubExtension.Id, 
                                            gitHubExtension.DownloadUrl, 
                                            ex.Message));
                                    }
                                    catch (Exception ex)
                                    {
                                        failedToUpgrade.Add(gitHubExtension.Id);
                                        LogHelper.Error(ResourcesHelper.GetValue(
                                            "MainWindow_FailedToUpgradeExtension_0_FromURL_1_",
                                            gitHubExtension.Name ?? gitHubExtension.Id,
                                            gitHubExtension.DownloadUrl),
                                            ex);
                                    }

                                    await TaskRunner.DelayUntilRemainTimeElapsedAsync(stardDateTime);
                                    stardDateTime = DateTime.Now;
                                }
                            }
                        }

                        // mark the check as done when every extension could be upgraded
                        if (failedToUpgrade.Count == 0 && extensionsNoUpdates.Count == 0)
                            FolderHelper.CreateCheckedFile(extensionsFolderPath, "checked");

                        await TaskRunner.DelayUntilRemainTimeElapsedAsync(stardDateTime);

                        // Only non-empty lists get a section. For example, upgraded {B}, no
                        // failures and no update for {C} gives two sections followed by the
                        // restart note.
                        var messageBuilder = new StringBuilder();
                        if (upgraded.Count > 0)
                        {
                            messageBuilder.AppendLine(ResourcesHelper.GetValue("MainWindow_TheFollowingExtensionsUpgraded"));
                            messageBuilder.AppendLine(string.Join(Environment.NewLine, upgraded.Select(id => " - " + id)));
                        }
                        if (failedToUpgrade.Count > 0)
                        {
                            messageBuilder.AppendLine(ResourcesHelper.GetValue("MainWindow_TheFollowingExtensionsFailedToUpgraded"));
                            messageBuilder.AppendLine(string.Join(Environment.NewLine, failedToUpgrade.Select(id => " - " + id)));
                        }
                        if (extensionsNoUpdates.Count > 0)
                        {
                            messageBuilder.AppendLine(ResourcesHelper.GetValue("MainWindow_NoUpdatesFoundForExtensions"));
                            messageBuilder.AppendLine(string.Join(Environment.NewLine, extensionsNoUpdates.Select(id => " - " + id)));
                        }
                        // The restart note is added only when at least one extension was actually
                        // upgraded.
                        if (upgraded.Count > 0)
                        {
                            messageBuilder.AppendLine();
                            messageBuilder.AppendLine(ResourcesHelper.GetValue("MainWindow_InOrderToActivateTheFeaturesYouNeedToRestartTheDesigner"));
                        }

                        message = messageBuilder.ToString();
                        progress.Report(message);
                        await progress.DoneAsync(30000);
                    }
                });
        }
    }
}
