/*
 * Saves the open package to disk, watches the saved file for outside edits, uploads the package to
 * a hub, and routes menu commands to dialogs, preview, update, undo/redo, zoom and
 * package-explorer state. Saving builds a zip from the temp package folder, then replaces the
 * target file while _suppressFileWatcher is set, and records the new write time in
 * _savedFileWriteTime. The watcher callback checks both values, so the window's own save does not
 * show the reload button. The watcher is rebuilt whenever the view model's PackageFolderPath
 * changes. Uploading checks the name, licence and hub status, then deploys through a staged
 * progress display.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace Obdenix.Designer;

public partial class MainWindow
{
    /// <summary>
    /// UTC last-write time of the target file, read right after a save moves the new archive into
    /// place. OnExternalFileChanged drops any event whose file still has exactly this time, so only
    /// writes made after the save can show the reload button.
    /// </summary>
    private DateTime _savedFileWriteTime;

    /// <summary>
    /// Returns true only when the archive was built and moved onto fileName. It returns false when
    /// validation fails, when archive creation is not handled successfully, when no zip file
    /// exists, or when an UnauthorizedAccessException sends the user to SaveAs. The optional action
    /// runs after the move and before the package is marked unchanged.
    /// </summary>
    private async Task<bool> SaveFileAsync(string fileName, Action? action = null)
    {
        // Assigned inside the dispatched lambda and read only after that lambda has been awaited,
        // so the returned value reflects how far the lambda got.
        var saved = false;
        await Dispatcher.TryRunAsync(async () =>
        {
            // A failed validation leaves saved false and also skips the recent-files reload at the
            // end.
            if (!ValidatePackage())
            {
                return;
            }
            UserFeedbackHelper.SendFeedbackAsync(
                Core.Versioning.CurrentVersion.IsCurrentDevMaster, Current?.ViewModel.Package);
            // A pending old certificate password is applied to the temp folder with the manifest
            // key before zipping. It is then cleared, so a later save does not update the
            // passwords a second time.
            if (Current?.ViewModel?.OldCertificatePassword != null)
            {
                X509CertificateHelper.UpdatePasswords(
                    Current.ViewModel.Package.Manifest.Key, Current.ViewModel.OldCertificatePassword, Current.ViewModel.TempPackageFolderPath);
                Current.ViewModel.OldCertificatePassword = null;
            }

            var viewModel = ViewModel;
            var package = viewModel.Package;
            package.Manifest.CreatedDesignerVersion = Core.Versioning.CurrentVersion.Version.ToString();
            package.Manifest.Title = Path.GetFileName(fileName).ToString().Split('♠').Last();
            var packageFilePath = string.Empty;
            var tempPackageFolderPath = ViewModel.TempPackageFolderPath;
            // The temp folder must exist before thumb.png is written into it, because the archive
            // is built from that folder's contents.
            PackageHelper.EnsureTempPackageFolderExists(tempPackageFolderPath, viewModel.PackageFolderPath);
            var targetFilePath = tempPackageFolderPath + "/thumb.png";
            // UI packages get a screenshot of the designer as thumbnail; every other
            // package type gets the fixed flows image.
            if (package.Type == PackageInfoTypes.UI)
            {
                using Stream stream = File.Create(targetFilePath);
                // The using declaration closes the stream when this block ends, so the screenshot
                // file is complete before the archive is built from the folder.
                Designer.TakeScreenshot().Save(stream);
            }
            else
            {
                // Non-UI packages always get the same embedded image, loaded from the
                // application's pack resources.
                ImageHelper.SaveToFile(
                    new BitmapImage(new Uri(
                        "pack://application:,,,/Obdenix.Designer;component/Resources/Images/Backstage/flows.png",
                        UriKind.Absolute)), targetFilePath);
            }
            // packageFilePath is assigned inside this lambda and read after the await. If creation
            // fails before the assignment, it stays empty. The first flag is uploading, which is
            // false here, unlike in the hub upload.
            var result = (await Core.TaskRunner.RunOnCurrentThreadAsync(this,
                ResourcesHelper.GetValue("_General_CreatingVisualization_"), async () =>
                {
                    packageFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package,
                                   tempPackageFolderPath, false, false, false);
                }).ConfigureAwait(true));
            // When Handle reports failure, nothing is moved, saved stays false and the
            // recent-files list is not reloaded.
            if (!result.Handle())
            {
                return;
            }
            try
            {
                // A missing zip file leaves saved false, but the recent-files reload below still
                // runs.
                if (File.Exists(packageFilePath))
                {
                    SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(fileName));
                    // The flag covers watcher events handled while the delete and move run. Events
                    // that arrive later are filtered by the write-time comparison recorded below.
                    // The finally block clears the flag even if Move throws.
                    _suppressFileWatcher = true;
                    try
                    {
                        if (File.Exists(fileName))
                        {
                            // The old file is deleted first because File.Move without an overwrite
                            // option throws when the destination exists.
                            File.Delete(fileName);
                        }
                        File.Move(packageFilePath, fileName);
                        _savedFileWriteTime = File.GetLastWriteTimeUtc(fileName);
                    }
                    finally
                    {
                        _suppressFileWatcher = false;
                    }

                    // The caller's action runs only after a successful move, and before
                    // SetUnchanged clears the changed state.
                    action?.Invoke();
                    viewModel.SetUnchanged();
                    saved = true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied on the directory setting, delete or move falls back to the Save As
                // flow, and saved stays false. Other exceptions are left to TryRunAsync.
                SaveAs();
            }

            // Runs after every path that got past validation and archive creation, whether or not
            // the file was written.
            TemplatesHelper.LoadRecentlyFiles(ViewModel.RecentTemplates);
        }).ConfigureAwait(false);
        // Because of ConfigureAwait(false), this line may run off the UI thread; it only reads the
        // captured local.
        return saved;
    }

    /// <summary>
    /// Leaner save without a thumbnail, feedback, certificate update or title change, and it
    /// reports no success value. The delete-move-record sequence runs in the callback passed to
    /// Handle and is marshalled through TryRunWithDispatcher. Access errors here have no Save As
    /// fallback.
    /// </summary>
    private Task SaveFile(string fileName, Action? action = null)
    {
        return Dispatcher.TryRunAsync(async () =>
        {
            if (!ValidatePackage())
            {
                return;
            }

            var viewModel = ViewModel;
            var package = viewModel.Package;
            var packageFilePath = string.Empty;
            var tempPackageFolderPath = ViewModel.TempPackageFolderPath;
            (await Core.TaskRunner.RunOnCurrentThreadAsync(this,
                ResourcesHelper.GetValue("_General_CreatingVisualization_"), async () =>
                {
                    packageFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package,
                        tempPackageFolderPath, false, false, false);
                })).Handle(() =>
            {
                // Without a zip file nothing is moved and the package keeps its changed state.
                if (File.Exists(packageFilePath))
                {
                    this.TryRunWithDispatcher(() =>
                    {
                        SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(fileName));
                        // Same suppression and write-time recording as in SaveFileAsync, so the
                        // watcher ignores this save too.
                        _suppressFileWatcher = true;
                        try
                        {
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
                            File.Move(packageFilePath, fileName);
                            _savedFileWriteTime = File.GetLastWriteTimeUtc(fileName);
                        }
                        finally
                        {
                            _suppressFileWatcher = false;
                        }
                        action?.Invoke();
                        viewModel.SetUnchanged();
                    });
                }
            });
        });
    }

    /// <summary>
    /// Only a change to PackageFolderPath rebuilds the watcher. Other properties and a null
    /// argument are ignored.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs? e)
    {
        if (e?.PropertyName == nameof(MainWindowViewModel.PackageFolderPath))
        {
            UpdateFileWatcher();
        }
    }

    /// <summary>
    /// Always stops the previous watcher and hides the reload button first, so clearing or
    /// switching the path never leaves a stale watcher. The path is checked with File.Exists, so it
    /// must name an existing file. A directory, an empty value or a missing file ends with no
    /// watcher.
    /// </summary>
    private void UpdateFileWatcher()
    {
        StopFileWatcher();
        ReloadFileButton.Visibility = Visibility.Collapsed;

        var packageFolderPath = ViewModel?.PackageFolderPath;
        if (packageFolderPath.IsNullOrEmpty() || !File.Exists(packageFolderPath))
        {
            return;
        }

        try
        {
            // Watches the containing directory, filtered to the exact file name. For example,
            // C:\x\a.pbfx gives Path C:\x and Filter a.pbfx. FileName in NotifyFilter lets a
            // rename onto the file raise an event.
            _fileWatcher = new FileSystemWatcher
            {
                Path = Path.GetDirectoryName(packageFolderPath),
                Filter = Path.GetFileName(packageFolderPath),
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
            };
            _fileWatcher.Changed += OnExternalFileChanged;
            _fileWatcher.Created += OnExternalFileChanged;
            // Handlers are attached before EnableRaisingEvents is set, so no early event goes
            // unhandled.
            _fileWatcher.Renamed += OnExternalFileRenamed;
            _fileWatcher.EnableRaisingEvents = true;
        }
        catch (Exception ex)
        {
            // Failure is logged and not rethrown, so the window keeps working without
            // outside-change detection.
            LogHelper.Error("Unable to start file watcher.", ex);
        }
    }

    /// <summary>
    /// Disables events before detaching the handlers and disposing. Setting the field to null makes
    /// a second call a no-op.
    /// </summary>
    private void StopFileWatcher()
    {
        if (_fileWatcher != null)
        {
            _fileWatcher.EnableRaisingEvents = false;
            _fileWatcher.Changed -= OnExternalFileChanged;
            _fileWatcher.Created -= OnExternalFileChanged;
            _fileWatcher.Renamed -= OnExternalFileRenamed;
            _fileWatcher.Dispose();
            _fileWatcher = null;
        }
    }

    /// <summary>
    /// RenamedEventArgs derives from FileSystemEventArgs, and its FullPath is the new name, so the
    /// same write-time check applies.
    /// </summary>
    private void OnExternalFileRenamed(object sender, RenamedEventArgs e)
    {
        OnExternalFileChanged(sender, e);
    }

    /// <summary>
    /// Watcher events arrive on a worker thread. An event is dropped while a save is moving the
    /// file, or when the file's write time still equals the time recorded at the last save. For
    /// example, a save records time T, its own Changed event reads T and is ignored, and a later
    /// outside edit gives a different time. A deleted file reports a fixed default time, which also
    /// differs from T.
    /// </summary>
    private void OnExternalFileChanged(object sender, FileSystemEventArgs e)
    {
        if (_suppressFileWatcher || File.GetLastWriteTimeUtc(e.FullPath) == _savedFileWriteTime)
        {
            return;
        }
        // The button is a UI element, so its visibility is changed through the dispatcher rather
        // than on the watcher thread.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            ReloadFileButton.Visibility = Visibility.Visible;
        }));
    }

    /// <summary>
    /// Being async void, it catches every exception itself and shows it. An empty or missing path
    /// returns silently. Declining the confirmation returns with the button still visible.
    /// Otherwise the button is hidden and the package is reloaded from the file path.
    /// </summary>
    private async void OnReloadFileButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var packageFolderPath = ViewModel?.PackageFolderPath;
            if (packageFolderPath.IsNullOrEmpty() || !File.Exists(packageFolderPath))
            {
                return;
            }

            // The user is asked to confirm only when there are unsaved changes; a clean package
            // reloads straight away.
            if (ViewModel!.HasChanges &&
                !MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_FileChangedExternallyConfirm")))
            {
                return;
            }

            ReloadFileButton.Visibility = Visibility.Collapsed;
            await ViewModel.CreateNewPackageAsync(packageFolderPath).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    /// <summary>
    /// The manifest is replaced only when the dialog returns true. Cancelling keeps the current
    /// manifest object.
    /// </summary>
    private void OnEditManifestCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new EditManifestDialog(ViewModel.Package.Manifest) { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                ViewModel.Package.Manifest = dlg.ViewModel.Manifest;
            }
        });
    }

    /// <summary>
    /// Properties are replaced only on a true dialog result, in the same way as the manifest.
    /// </summary>
    private void OnEditPropertiesCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new EditPropertiesDialog(ViewModel.Package.Properties) { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                ViewModel.Package.Properties = dlg.ViewModel.Properties;
            }
        });
    }

    /// <summary>
    /// Flows are replaced with the dialog's collection only on a true result.
    /// </summary>
    private void OnManageFlowsCommandExecuted(object sender, EventArgs? args)
    {
        this.TryRun(() =>
        {
            var dlg = new ManageFlowsDialog(ViewModel.Package.Flows) { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                ViewModel.Package.Flows = dlg.Flows;
            }
        });
    }

    /// <summary>
    /// Opened modally, and its result is not used.
    /// </summary>
    private void OnManageCertificatesCommandExecuted(object sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new ManageX509CertificatesDialog(
                CertificateType.All,
                null,
                null,
                false,
                false
            ) { Owner = this };
            dlg.ShowDialog();
        });
    }

    /// <summary>
    /// Opened modally with no script data, and its result is not used.
    /// </summary>
    private void OnScriptEditorCommandExecuted(object sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new EditScriptDataDialog(null, null, null, true, false, null) { Owner = this };
            dlg.ShowDialog();
        });
    }

    /// <summary>
    /// Gates the upload in this order: flows defined, hub URL set, not a cloud hub, then a licence
    /// that is not None. Each failure shows an error and stops. Next comes the name check, then a
    /// staged progress run: validate, build the archive, fetch the hub status, confirm an override
    /// if needed, and deploy.
    /// </summary>
    private void OnUploadDataCommandExecutedAsync(object sender, EventArgs? e)
    {
        this.TryRun(async () =>
        {
            var package = ViewModel.Package;
            if (package.Flows == null || package.Flows.Count == 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FlowInfoCollection_NoFlowsDefined"));
                return;
            }
            if (ViewModel.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_PleaseConnectToObdenixHub"));
                return;
            }
            if (ViewModel.ObdenixHubInfo.IsCloudHub)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ObdenixHubOnlineNotSupported"));
                return;
            }

            try
            {
                // The licence refresh is cancelled after 10 seconds. Any exception, including that
                // cancellation, is swallowed, so the previously stored licence values are used for
                // the check below.
                var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(10));
                var response =
                    await ObdenixHUBHelper.GetHubInfoAsync(ViewModel.ObdenixHubInfo.HubUrl,
                        ViewModel.ObdenixHubInfo.UserGroupKey, cts.Token).ConfigureAwait(true);
                if(response != null)
                {
                    // Stored values are updated only when the hub returned a response.
                    ViewModel.ObdenixHubInfo.LicenseType = (HubLicenseType)response.LicenseType;
                    ViewModel.ObdenixHubInfo.LicenseIsValid = response.LicenseIsValid;
                }
            }
            catch { }
            if (ViewModel.ObdenixHubInfo.LicenseType == HubLicenseType.None)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_YourLicenseDoesNotAllowToUseDataProjects"));
                return;
            }

            // These values are copied before the progress lambda, so the deploy uses what held
            // when the upload started.
            var packageID = package.Manifest.ID;
            var packageName = package.Manifest.Title;
            var tempPackageFolderPath = Current.ViewModel.TempPackageFolderPath;
            var hubUrl = ViewModel.ObdenixHubInfo.HubUrl;
            var userGroupKey = ViewModel.ObdenixHubInfo.UserGroupKey;
            // Builds a usable upload name from the manifest title. For example, "Flow.zip" becomes
            // "Flow". A blank title, a title that parses as a Guid, an invalid file name, or
            // exactly "Obdenix" marks the name invalid and leads to a prompt.
            var invalidPackageName = false;
            if (packageName.IsNullOrWhiteSpace())
            {
                // invalid name
                invalidPackageName = true;
            }
            else if (packageName.EndsWith("pbfx", StringComparison.InvariantCultureIgnoreCase) ||
                     packageName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // Strips the extension. A title of ".zip" becomes empty and is then marked
                // invalid.
                packageName = Path.GetFileNameWithoutExtension(packageName);
                if (packageName.IsNullOrWhiteSpace() || !packageName.IsValidFileName())
                {
                    invalidPackageName = true;
                }
            }
            else
            {
                if (Guid.TryParse(packageName, out _) ||
                    !packageName.IsValidFileName())
                {
                    invalidPackageName = true;
                }
            }

            // The default name itself counts as invalid. The comparison is exact and
            // case-sensitive.
            if (packageName == "Obdenix")
            {
                invalidPackageName = true;
            }

            // The prompt is pre-filled with "Obdenix" and checked by ValidatePackageName. An
            // accepted value also becomes the manifest title. Cancelling ends the upload before
            // any hub work.
            if (invalidPackageName)
            {
                packageName = "Obdenix";
                var dlg = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_Upload"), packageName,
                    ResourcesHelper.GetValue("_General_Name"), ValidatePackageName) { Owner = this };
                if (dlg.ShowDialog() == true)
                {
                    package.Manifest.Title = packageName = dlg.NewValue;
                }
                else
                {
                    return;
                }
            }

            // Normalises the final name again: a blank value becomes "Obdenix", and a value that
            // is not a valid file name is passed through CleanFileName.
            if (packageName.IsNullOrWhiteSpace())
            {
                packageName = "Obdenix";
            }
            else if (!packageName.IsValidFileName())
            {
                packageName = packageName.CleanFileName();
            }

            (await Core.TaskRunner.RunOnCurrentThreadAsync(this,
                ResourcesHelper.GetValue("MainWindow_DeployingHubflow"),
                async (progress, cancellationToken) =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Each stage records its start time, and DelayUntilRemainTimeElapsedAsync is
                    // awaited with it before the next progress message is reported.
                    var start = DateTime.Now;

                    progress.Report(ResourcesHelper.GetValue("MainWindow_ValidatingHubflowPackage"));
                    // The callback hides the progress display when called with true and shows it
                    // again when called with false. A failed validation returns quietly, with
                    // nothing uploaded.
                    if (!ValidatePackage(false, action: before =>
                        {
                            if (before)
                            {
                                progress.Hide();
                            }
                            else
                            {
                                progress.Show();
                            }
                        }))
                    {
                        return;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    await Core.TaskRunner.DelayUntilRemainTimeElapsedAsync(start);
                    start = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_CreatingHubflowPackage"));

                    // Built with uploading set to true, then read fully into memory for the deploy
                    // call.
                    var packageFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package,
                        tempPackageFolderPath, uploading: true, false, false);
                    var packageFileData = File.ReadAllBytes(packageFilePath);

                    cancellationToken.ThrowIfCancellationRequested();
                    await Core.TaskRunner.DelayUntilRemainTimeElapsedAsync(start);
                    start = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_RetrievingHubflowStatus"));
                    ObdenixHUBFlowStatus? resultStatus;
                    try
                    {
                        resultStatus = await ObdenixHUBHelper.GetHubflowStatusAsync(hubUrl,
                            userGroupKey, packageID, cancellationToken).ConfigureAwait(true);
                    }
                    catch (HttpRequestException e)
                    {
                        // The progress display is hidden before any error message. If
                        // ShowReadableErrorMessage returns true, the upload stops; otherwise the
                        // exception is rethrown to the task runner.
                        progress.Hide();
                        if (ExceptionHelper.ShowReadableErrorMessage(e, this))
                        {
                            return;
                        }
                        throw e;
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    await Core.TaskRunner.DelayUntilRemainTimeElapsedAsync(start);
                    start = DateTime.Now;
                    progress.Report(ResourcesHelper.GetValue("MainWindow_DeployingHubflowPackage"));

                    var resetVariableValues = false;
                    // When the hub reports FlowAdded, the user must confirm the override. If any
                    // list, string, boolean or number element has Save set, the confirmation also
                    // offers resetting the stored variables through resetVariableValues. Otherwise
                    // a plain confirmation is shown and the reset stays false. Declining ends the
                    // upload.
                    if (resultStatus.FlowAdded)
                    {
                        bool wasTriggered;
                        if (!package.Data.Elements.Any(t => t is ObdenixListElementInfo { Save: true }) &&
                            !package.Data.Elements.Any(w => w is ObdenixStringElementInfo { Save: true }) &&
                            !package.Data.Elements.Any(x => x is ObdenixBooleanElementInfo { Save: true }))
                        {
                            wasTriggered = package.Data.Elements.Any(y => y is ObdenixNumberElementInfo { Save: true });
                        }
                        else
                        {
                            wasTriggered = true;
                        }
                        var cancel = false;
                        progress.Hide();
                        if (wasTriggered)
                        {
                            if (!MessageBoxHelper.Confirm(this,
                                    ResourcesHelper.GetValue(
                                        "MainWindow_DoYouWantToOverrideTheExistingHubflow"),
                                    ResourcesHelper.GetValue("MainWindow_ResetStoredVariables"),
                                    out resetVariableValues))
                            {
                                cancel = true;
                            }
                        }
                        else if (!MessageBoxHelper.Confirm(this,
                                     ResourcesHelper.GetValue(
                                         "MainWindow_DoYouWantToOverrideTheExistingHubflow")))
                        {
                            cancel = true;
                        }

                        if (cancel)
                        {
                            return;
                        }
                        progress.Show();
                    }

                    // Deploys using the cleaned name, not the manifest ID used for the status
                    // query, together with the reset choice.
                    await ObdenixHUBHelper.DeployHubflowAsync(hubUrl, userGroupKey, packageName,
                        packageFileData, resetVariableValues, cancellationToken).ConfigureAwait(true);
                    await Core.TaskRunner.DelayUntilRemainTimeElapsedAsync(start);
                    progress.Report(ResourcesHelper.GetValue("MainWindow_HubflowUploaded"));
                    await progress.DoneAsync(3500);
                })).Handle();
        });
    }

    private async void OnPreviewCommandExecutedAsync(object? sender, EventArgs? e)
    {
        await this.TryRunWithDispatcherAsync(async () =>
        {
            await StartPreviewAsync(false);
        });
    }

    /// <summary>
    /// Asks for confirmation only when the package contains WPF-only components; declining skips
    /// the preview.
    /// </summary>
    private async void OnPreviewUwpCommandExecutedAsync(object? sender, EventArgs? e)
    {
        if (ViewModel.Package.ContainsComponentsOnlyUsedByTheWpfRuntime() && !MessageBoxHelper.Confirm(this,
                "UWP Runtime may fail, because package contain components that can only be used with the WPF runtime. Still continue?"))
        {
            return;
        }

        await this.TryRunWithDispatcherAsync(async () =>
        {
            await StartPreviewAsync(false);
        });
    }

    private void OnPreviewPropertiesCommandExecuted(object? sender, EventArgs? e)
    {
        // Runs through the dispatcher's TryRun rather than the window's TryRunWithDispatcher.
        Dispatcher.TryRun(ShowPreviewProperties);
    }

    private void OnAboutCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new AboutDialog { Owner = this };
            dlg.ShowDialog();
        });
    }

    private void OnHelpCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // The help address comes from a resource entry rather than from code.
            ProcessHelper.OpenPath(ResourcesHelper.GetValue("_General_Https_help_obdenix_com_en_"));
        });
    }

    /// <summary>
    /// The confirmation is owned by the application's main window. Declining returns before any
    /// update work starts.
    /// </summary>
    private async void OnUpdateCommandExecutedAsync(object? sender, EventArgs? e)
    {
        if (!MessageBoxHelper.Confirm(Application.Current.MainWindow,
                ResourcesHelper.GetValue(
                    "DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa",
                    "\n")))
        {
            return;
        }

        await this.TryRunWithDispatcherAsync(async () =>
        {
            await DesignerHelper.UpdateDesignerAsync(this);
        });
    }

    /// <summary>
    /// Same confirmation as the normal update, then updates to the release build instead.
    /// </summary>
    private async void OnUpdateToReleaseCommandExecutedAsync(object? sender, EventArgs? e)
    {
        if (!MessageBoxHelper.Confirm(Application.Current.MainWindow,
                ResourcesHelper.GetValue(
                    "DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa",
                    "\n")))
        {
            return;
        }

        await this.TryRunWithDispatcherAsync(async () =>
        {
            await DesignerHelper.UpdateDesignerToReleaseAsync(this);
        });
    }

    private void OnUndoCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // Undoes a single step.
            App.UndoManager.Undo();
        });
    }

    /// <summary>
    /// Undoes every step down to and including the clicked entry, passing index + 1 as the count.
    /// For example, the entry at index 2 gives Undo(3). An entry not found in the list (index -1)
    /// does nothing.
    /// </summary>
    private void OnUndoButtonMenuItemClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var actions = App.UndoManager.UndoActions;
            if (
                (sender as MenuItem)!.DataContext is UndoAction clickedItem
            )
            {
                int index = actions.IndexOf(clickedItem);
                if (index > -1)
                {
                    App.UndoManager.Undo((index + 1));
                }
            }

        });
    }

    private void OnRedoCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            App.UndoManager.Redo();
        });
    }

    /// <summary>
    /// Mirrors the undo menu: the entry at index 2 gives Redo(3), and an unknown entry is ignored.
    /// </summary>
    private void OnRedoButtonMenuItemClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var actions = App.UndoManager.RedoActions;
            if (
                (sender as MenuItem)!.DataContext is UndoAction clickedItem
            )
            {
                int index = actions.IndexOf(clickedItem);
                if (index > -1)
                {
                    App.UndoManager.Redo((index + 1));
                }
            }

        });
    }

    /// <summary>
    /// Zooms to 1.0 and then centres the view. Current is assumed to be non-null.
    /// </summary>
    private void OneHundredPercentButtonClick(object? sender, RoutedEventArgs? e)
    {
        Current!.Designer.AnimatedZoomTo(1.0);
        Current.Designer.ScrollToCenter();
    }

    private void FillButtonClick(object? sender, RoutedEventArgs? e)
    {
        Current!.Designer.AnimatedZoomToFill();
    }

    /// <summary>
    /// The new screen is added under GetScreenRoot(). Selection then moves to index Screens.Count -
    /// 1, the last screen in the collection. Cancelling the prompt adds nothing.
    /// </summary>
    private void OnInsertScreenCommandExecuted(object? sender, EventArgs? e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_AddScreen"), ResourcesHelper.GetValue("_General_ScreenTitle"), ValidateScreenName) {Owner = this};
            if (dlg.ShowDialog() == true)
            {
                ViewModel.AddScreen(GetScreenRoot(), dlg.NewValue);

                SetDesignerScreenWithSelectionInPackageExplorer(ViewModel.Package.Screens.Count - 1);
            }
        });
    }

    /// <summary>
    /// Returns the node's name when it sits directly under "PackageExplorer", or when its parent is
    /// "Scripts" and that parent sits directly under "PackageExplorer". A null item, another data
    /// context or any deeper node gives null.
    /// </summary>
    private string? CheckIfTreeViewItemIsStaticFolder(TreeViewItem item)
    {
        var dataNode = item?.DataContext as TreeViewNodeItem;
        if(dataNode?.Parent?.Name == "PackageExplorer")
        {
            return dataNode.Name;
        }
        var script = dataNode;
        if (script?.Parent?.Name == "Scripts")
        {
            if (script?.Parent?.Parent?.Name == "PackageExplorer")
            {
                return script.Name;
            }
        }
        return null;
    }

    /// <summary>
    /// Expects "name|e" or "name|c"; a string that does not split into exactly two parts is
    /// ignored. Both states for the name are removed before the new one is added, so each folder
    /// keeps one entry. For example, "Scripts|e" removes "Scripts|e" and "Scripts|c", then adds
    /// "Scripts|e". Nothing is saved when no stored state exists.
    /// </summary>
    private void SetPackageExplorerItemsExpandCollapse(string folderName)
    {
        if (folderName.IsNullOrEmpty() || folderName.Split('|').Length != 2)
        {
            return;
        }
        var state = SettingsHelper.ReadPackageExplorerItemsExpandCollapse();
        if (state == null)
        {
            return;
        }

        var name = folderName.Split('|')[0];

        state.Remove($"{name}|e");
        state.Remove($"{name}|c");

        state.Add(folderName);
        SettingsHelper.SavePackageExplorerItemsExpandCollapse(state);
    }

    /// <summary>
    /// Does nothing unless _userClickedExpandOrCollapse is set, and clears that flag once it has
    /// run. The expanded state is saved only when the event came from a TreeViewItem while the left
    /// button is held. The node's IsExpanded is then synced, and expanding a Data or VariableNode
    /// node refreshes reference highlighting.
    /// </summary>
    private void OnPackageExplorerTreeViewItemExpanded(object sender, RoutedEventArgs e)
    {
        if (!_userClickedExpandOrCollapse)
        {
            return;
        }
        if (e.OriginalSource is TreeViewItem originalSourceItem && Mouse.LeftButton == MouseButtonState.Pressed)
        {
            var folderName = CheckIfTreeViewItemIsStaticFolder(originalSourceItem);
            SetPackageExplorerItemsExpandCollapse($"{folderName}|e");
        }
        this.TryRunWithDispatcher(() =>
        {
            if (sender is not TreeViewItem item)
            {
                return;
            }
            if ((item)?.Header is not TreeViewNodeItem dataModel)
            {
                return;
            }

            dataModel.IsExpanded = item.IsExpanded;

            if ((dataModel.Type == TreeViewNodeItemTypes.Data || dataModel.Type == TreeViewNodeItemTypes.VariableNode))
            {
                HighlightReferencedSourcesForSelectedControls();
            }
        });
        _userClickedExpandOrCollapse = false;
    }
}
