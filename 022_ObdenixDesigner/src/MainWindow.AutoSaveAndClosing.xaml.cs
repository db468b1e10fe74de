/*
 * Runs the main window's lifecycle around packages: backstage visibility, recovery of an
 * auto-saved package at load, a periodic auto-save of the active document, and a close sequence
 * that prompts for every changed document before cleanup. Auto-save zips a document's temp folder
 * into one file per document and keeps an exclusive stream open on it, so the load-time recovery
 * scan skips snapshots that a running window still holds. Closing is a two-pass flow: the first
 * Closing event is cancelled, prompts and cleanup are awaited, then IsClosing is set and Close is
 * queued again. The remaining handlers route ribbon commands, clipboard actions, language and
 * theme changes, recent-file opening and explorer filter clearing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using Syncfusion.UI.Xaml.Grid;
using Obdenix.Common;
using Timer = System.Timers.Timer;
using Versioning = Obdenix.Designer.Core.Versioning;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Shows the backstage, moves the title to the left and hides the tab session strip;
        /// HideBackStage reverses all three. Both do nothing while BackStage is null.
        /// </summary>
        public void ShowBackStage()
        {
            if (BackStage == null)
                return;
            BackStage.Visibility = Visibility.Visible;
            TitleTextAlignment = HorizontalAlignment.Left;
            _tabSession?.SetVisible(false);
        }

        public void HideBackStage()
        {
            if (BackStage == null)
                return;
            BackStage.Visibility = Visibility.Hidden;
            TitleTextAlignment = HorizontalAlignment.Center;

            _tabSession?.SetVisible(true);
        }

        /// <summary>
        /// Removes the old-packages temp folder recursively, then looks for a package to recover.
        /// Everything is caught and logged because this is an async void handler.
        /// </summary>
        private async void OnLoadedAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                var oldPackagesFolder = Path.Combine(PackageHelper.TempFolderPath, PackageHelper.OldPackagesFolderName);
                if (Directory.Exists(oldPackagesFolder))
                    Directory.Delete(oldPackagesFolder, true);
   
                await CheckIfAutoSavedFileExists();
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        private async Task CheckIfAutoSavedFileExists()
        {
            try
            {
                var autoSaveFolders = new[] { PackageHelper.AutoSaveFolderPath, PackageHelper.LegacyAutoSaveFolderPath };
                        // Gathers package files from the current and legacy auto-save folders,
                        // newest first by last write time; folders that do not exist are skipped.
                        var autoSavedFiles = autoSaveFolders
                            .Where(Directory.Exists)
                            .SelectMany(dir => Directory.GetFiles(dir, "*." + PackageHelper.PackageExtension))
                            .OrderByDescending(f => new FileInfo(f).LastWriteTime)
                            .ToList();

                        string mostRecentFile = null;
                        // Picks the newest file that can be opened exclusively. A snapshot still
                        // held by a running window's auto-save stream throws here and is passed
                        // over. Example: A (newest, locked) and B (older, free) give B.
                        foreach (var file in autoSavedFiles)
                        {
                            try
                            {
                                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                                {
                                    // file not in use -> okay to use
                                    mostRecentFile = file;
                                    break;
                                }
                            }
                            catch
                            {
                                // file in use by another process -> skip
                            }
                        }


                // A recovered package opens as unsaved: PackageFolderPath is cleared and the
                // package is marked changed, so HasChanges is raised and the content must be saved
                // somewhere explicitly.
                if (!string.IsNullOrEmpty(mostRecentFile) && MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_UnsavedPackage")))
                {
                    await ViewModel.CreateNewPackageAsync(mostRecentFile);
                    ViewModel.PackageFolderPath = null;
                    ViewModel.Package.SetChanged();
                    ViewModel.RaisePropertyChanged(nameof(ViewModel.HasChanges));

                    HideBackStage();
                }

                // The chosen snapshot is deleted whether the user accepted or declined, so the
                // prompt does not come back on the next start.
                if (!string.IsNullOrEmpty(mostRecentFile))
                    File.Delete(mostRecentFile);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Creates a 20000 ms System.Timers.Timer, whose Elapsed handler runs off the UI thread.
        /// The timer is stopped at the start of each tick and restarted in finally, so a slow save
        /// cannot overlap the next tick and a failure does not end auto-saving.
        /// </summary>
        private void InitializeAutoSave()
        {
            _autoSaveTime = new Timer(20000);
            _autoSaveTime.Elapsed += (s, e) =>
            {
                try
                {
                    _autoSaveTime.Stop();

                    DocumentViewModel document = null;
                    // ActiveDocument belongs to the UI, so it is read through the dispatcher
                    // before the save work starts.
                    Current.TryRunWithDispatcher(() =>
                    {
                        document = ViewModel.ActiveDocument;
                    });

                    AutoSaveDocument(document);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                finally
                {
                    _autoSaveTime.Start();
                }
            };
            _autoSaveTime.Start();
        }

        /// <summary>
        /// Writes a snapshot of one document. It does nothing without a package or a temp folder,
        /// and it removes an existing snapshot when the package has no changes.
        /// </summary>
        private void AutoSaveDocument(DocumentViewModel document)
        {
            if (document?.Package == null)
                return;

            if (!document.Package.HasChanges)
            {
                ClearDocumentAutoSave(document);
                return;
            }

            var tempPackageFolderPath = document.TempPackageFolderPath;
            if (string.IsNullOrEmpty(tempPackageFolderPath))
                return;

            PackageHelper.EnsureTempPackageFolderExists(tempPackageFolderPath, document.PackageFolderPath);
            if (!Directory.Exists(tempPackageFolderPath))
                return;

            var package = document.Package;
            string packageFilePath = string.Empty;
            // The zip is built on the UI thread. If Current or its dispatcher is null, or building
            // the zip throws, packageFilePath stays empty and the method returns without touching
            // the old snapshot.
            Current?.Dispatcher?.Invoke(() =>
            {
                try
                {
                    packageFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package,
                        tempPackageFolderPath, false, true);
                }
                catch (Exception ex)
                {
                    LogHelper.Error("AutoSave was unable to create the package snapshot.", ex);
                    packageFilePath = string.Empty;
                }
            });
            if (packageFilePath.IsNullOrEmpty())
                return;

            // Each document gets one GUID-named snapshot file on its first save. The path is kept
            // so that later ticks replace the same file instead of adding new ones.
            if (string.IsNullOrEmpty(document.AutoSaveFilePath))
            {
                document.AutoSaveFilePath = Path.Combine(PackageHelper.AutoSaveFolderPath,
                    $"{Guid.NewGuid()}_tmp.{PackageHelper.PackageExtension}");
            }

            // The exclusive stream from the previous tick must be released first. It was opened
            // with FileShare.None, so File.Delete on the same file would fail while it is open.
            document.AutoSaveFilePathOpenStateStream?.Dispose();
            if (File.Exists(packageFilePath))
            {
                // An existing snapshot is deleted so the move can take its name. When there is no
                // file yet, the auto-save folder is created first because it may not exist.
                if (File.Exists(document.AutoSaveFilePath))
                    File.Delete(document.AutoSaveFilePath);
                else
                    Directory.CreateDirectory(Path.GetDirectoryName(document.AutoSaveFilePath));

                File.Move(packageFilePath, document.AutoSaveFilePath);
                try
                {
                    // Reopening the moved snapshot exclusively keeps it locked until the next tick
                    // or until it is cleared. A failure is only logged, which leaves the snapshot
                    // unlocked.
                    document.AutoSaveFilePathOpenStateStream = new FileStream(document.AutoSaveFilePath, FileMode.Open,
                        FileAccess.ReadWrite, FileShare.None);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
        }

        /// <summary>
        /// Releases the lock and deletes the snapshot file if it exists. The path is always reset
        /// to null, so the next change starts a new GUID-named file.
        /// </summary>
        private void ClearDocumentAutoSave(DocumentViewModel document)
        {
            if (document == null)
                return;

            if (!string.IsNullOrEmpty(document.AutoSaveFilePath) && File.Exists(document.AutoSaveFilePath))
            {
                document.AutoSaveFilePathOpenStateStream?.Dispose();
                File.Delete(document.AutoSaveFilePath);
            }

            document.AutoSaveFilePath = null;
        }

        /// <summary>
        /// false stops the timer and asks the view model to clear auto-save data. true calls
        /// InitializeAutoSave, which builds and starts a new timer.
        /// </summary>
        internal void ToggleAutoSave(bool value)
        {
            if (value == false)
            {
                _autoSaveTime.Stop();
                ViewModel.ClearAutoSave();
            }
            else
            {
                InitializeAutoSave();
            }
        }

        /// <summary>
        /// Handles the ContextMenuOpening event for the RibbonContextMenu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnRibbonContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Disable right-click context menu on the ribbon/tab strip.
            e.Handled = true;
        }

        private async Task<bool> ConfirmCloseAllDocumentsAsync()
        {
            // Save the active tab last so the user sees its save dialog already resolved
            // and the tab-switching animation doesn't interfere with modal dialogs.
            if (!await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true))
                return false;

            // The set of changed background documents is captured before any prompt. Saving a new
            // document can activate it, and that must not alter the list being walked.
            var backgroundDocs = ViewModel.Documents
                .Where(d => d != ViewModel.ActiveDocument && d.Package != null && d.Package.HasChanges)
                .ToList();

            // The first cancel stops the loop and returns false. Documents already saved before
            // that point stay saved.
            foreach (var doc in backgroundDocs)
            {
                if (!await PromptAndSaveBackgroundDocumentAsync(doc).ConfigureAwait(true))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when closing may continue past this document. "Save" counts only if the
        /// package is no longer changed afterwards, so a dismissed validation dialog or failed save
        /// still blocks closing.
        /// </summary>
        private async Task<bool> PromptAndSaveBackgroundDocumentAsync(DocumentViewModel document)
        {
            if (document?.Package == null || !document.Package.HasChanges)
                return true;

            var result = ThreeButtonsDialog.Call(this, new ThreeButtonsDialogOptions
            {
                Text = ResourcesHelper.GetValue("MainWindow_TabHasUnsavedChanges_0_", document.GetDisplayName()),
                Button1 = ResourcesHelper.GetValue("_General_Save"),
                Button2 = ResourcesHelper.GetValue("_General_Don_tSave"),
                Button3 = ResourcesHelper.GetValue("_General_Cancel")
            });

            // Button 1 saves and button 2 discards. Any other result, including closing the
            // dialog, counts as cancel.
            switch (result)
            {
                case 1: // Save
                    await SaveDocumentWithoutActivatingAsync(document).ConfigureAwait(true);
                    return !document.Package.HasChanges;
                case 2: // Don't Save
                    return true;
                default: // Cancel
                    return false;
            }
        }

        /// <summary>
        /// A document without a file path is activated and saved through the normal SaveAs or
        /// SaveFile path of the view model. One with a path is zipped and written in place while
        /// another tab stays active.
        /// </summary>
        private async Task SaveDocumentWithoutActivatingAsync(DocumentViewModel document)
        {
            if (document?.Package == null)
                return;

            // If no file path exists yet, switch to this tab so SaveAs triggers
            // its dialog in the correct context, save there, then restore.
            if (string.IsNullOrEmpty(document.PackageFolderPath))
            {
                ActivateDocument(document);
                if (ViewModel.PackageFolderPath.IsNullOrEmpty())
                    SaveAs();
                else
                    await SaveFile(ViewModel.PackageFolderPath);
                return;
            }

            // Existing package: use direct temp-folder logic (no tab switching).
            var package = document.Package;
            var tempFolder = document.TempPackageFolderPath;
            if (string.IsNullOrEmpty(tempFolder))
                return;

            PackageHelper.EnsureTempPackageFolderExists(tempFolder, document.PackageFolderPath);
            if (!Directory.Exists(tempFolder))
                return;

            // Validation problems let the user choose to save anyway. Dismissing that dialog
            // abandons this save and leaves the package changed, so closing stops.
            var results = PackageHelper.ValidatePackage(package, false);
            if (results.Count > 0)
            {
                var forceSave = new MessagesDialog { Owner = this };
                forceSave.InitializeForceSave(results);
                if (!forceSave.ShowDialog().GetValueOrDefault())
                    return;
            }

            package.Manifest.CreatedDesignerVersion = Versioning.CurrentVersion.Version.ToString();
            package.Manifest.Title = Path.GetFileName(document.PackageFolderPath).Split('♠').Last();

            var packageFilePath = string.Empty;
            // Building the zip goes through TaskRunner with a progress text. When Handle() on its
            // result is false, the save stops and the package stays changed.
            if (!(await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_CreatingVisualization_"),
                    async () =>
                    {
                        packageFilePath =
                            PackageHelper.CreateZipArchiveFromTempFolder(package, tempFolder, false, false);
                    }).ConfigureAwait(true)).Handle())
                return;

            if (!string.IsNullOrEmpty(packageFilePath) && File.Exists(packageFilePath))
            {
                // The flag is raised around the delete and move of the package file and cleared in
                // finally, even if Move throws.
                _suppressFileWatcher = true;
                try
                {
                    if (File.Exists(document.PackageFolderPath))
                        File.Delete(document.PackageFolderPath);
                    File.Move(packageFilePath, document.PackageFolderPath);
                }
                finally
                {
                    _suppressFileWatcher = false;
                }

                package.SetUnchanged();
            }
        }

        /// <summary>
        /// This is an async void handler, so closing is cancelled before the first await and the
        /// window is closed again once the prompts and cleanup have finished.
        /// </summary>
        private async void OnClosing(object sender, CancelEventArgs e)
        {
            // The second pass, started after IsClosing is set, returns without cancelling, so the
            // window really closes.
            if (IsClosing)
                return;
            // Cancel must be set before the first await, because the caller reads it as soon as
            // the handler yields.
            e.Cancel = true;

            // Check all dirty tabs, not just the active one.
            var confirmed = await ConfirmCloseAllDocumentsAsync();

            // Cleanup runs only when closing was confirmed. Each step catches and logs its own
            // failures so one failure does not block the next.
            if (confirmed)
            {
                try
                {
                    if (ExtensionManager != null)
                    {
                        await ExtensionManager.UnloadExtensionsAsync();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Unable to unload extensions.");
                    LogHelper.Error(ex);
                }

                try
                {
                    // Delete Extension Temp Folder
                    if (_extensionsSnapshotFolderPath != null && Directory.Exists(_extensionsSnapshotFolderPath))
                    {
                        Directory.Delete(_extensionsSnapshotFolderPath, true);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Unable to remove extension snapshot folder (" +
                                    _extensionsSnapshotFolderPath + ").");
                    LogHelper.Error(ex);
                }

                // Runs after extension cleanup and before the final close.
                await SaveTempFilesToHub();


                IsClosing = true;
                // Close is queued rather than called directly, so it runs after this handler has
                // returned and enters OnClosing again with IsClosing true.
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        /// <summary>
        /// Releases the taskbar badge and tab session and stops the file watcher, then runs
        /// application-wide shutdown steps last.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            _taskbarBadge?.Dispose();
            _tabSession?.Dispose();
            StopFileWatcher();
            DesignerHelper.BeforeCloseApplication();
        }

        #region Backstage

        private void OnExitRibbonButtonClick(object sender, RoutedEventArgs e)
        {
            // Goes through OnClosing, so the same prompts for changed documents apply.
            this.TryRun(() => { Close(); });
        }

        #endregion

        #region Copy Paste Cut (Implementation Command)

        private void OnCopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.TryRun(() => { Designer.CopySelectedControlsOrGroupsToClipboard(); });
        }

        private void OnPasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When the check throws, the fallback action sets CanExecute to false, so Paste stays
            // disabled.
            ObjectExtensions.TryRun(this, () => { e.CanExecute = Designer.CanPasteSelectedControlsFromClipboard(); },
                () => { e.CanExecute = false; });
        }

        private void OnPasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.TryRun(() => { Designer.PasteControlsOrGroupFromClipboard(); });
        }

        #endregion

        private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A change with no removed item, such as the first selection, is ignored, so the
                // setting is only saved when the user really switches language.
                if (e.RemovedItems.Count == 0)
                    return;

                // The culture is saved and applied to both LocalizationManager and Resources
                // before UpdateValues, so the refresh steps that follow read strings in the new
                // language.
                var cultureInfo = e.AddedItems[0] as CultureInfo;
                SettingsHelper.SaveSelectedLanguage(cultureInfo.Name);
                LocalizationManager.CurrentCulture = cultureInfo;
                Obdenix.Resources.Culture = cultureInfo;
                LocalizationManager.UpdateValues();

                UpdatePropertyGridObject();

                // The Introduction Panel has fixed Texts and needs to be translated so that it can be used for the Customer in his language
                VideosIntroduction.DoLanguageChange();

                if (ViewModel?.Package != null)
                {
                    ViewModel.UpdatePackageExplorerItemLanguage();
                }

                ViewModel.UpdateLanguageIcon();
                LoadTemplates();
            });
        }

        private void Themes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Same guard as the language list. Only the theme's string form is saved here.
                if (e.RemovedItems.Count == 0)
                    return;
                SettingsHelper.SaveSelectedTheme(e.AddedItems[0].ToString());
            });
        }

        #region Open && New

        private void OnNewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(ViewModel?.NewCommand);
        }

        private void OnOpenFromFileCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(ViewModel?.OpenFromFileCommand);
        }

        private void OnOpenFromHubCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(ViewModel?.OpenFromHubCommand);
        }

        #endregion

        #region Connect

        private void OnConnectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(ViewModel?.ConnectCommand);
        }

        #endregion

        #region Preview

        private void OnPreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(ViewModel?.PreviewCommand);
        }

        #endregion

        /// <summary>
        /// Opening a recent file hides the backstage first and proceeds only once the current
        /// package's changes are confirmed. A missing file offers to remove the entry from the
        /// recent list, with "\n\n" filling the message's placeholder.
        /// </summary>
        private async void OnOpenRecentObdenixsSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var recentPackage = e.NewValue as RecentFile;
                HideBackStage();
                if (recentPackage != null)
                {
                    try
                    {
                        if (await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true))
                        {
                            SaveTempFilesToHub();
                            var fileName = Path.Combine(recentPackage.Path, recentPackage.Name);

                            if (File.Exists(fileName))
                            {
                                await ViewModel.CreateNewPackageAsync(fileName);
                            }
                            else
                            {
                                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt",
                                        "\n\n")))
                                    ViewModel.RemoveRecentFile(recentPackage);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageBoxHelper.ShowError(this, exception);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void FilterClearButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.ClearFilter();
        }

        /// <summary>
        /// Resets all three explorer filters together: the tag selection, the tag filter on the
        /// view model and the text box.
        /// </summary>
        public void ClearFilter()
        {
            packageExplorerTagSelector.ClearSelection();
            ViewModel.ExplorerCurrentTagsFilter = null;
            PackageExplorerFilterTextBox?.Clear();
        }
    }
}
