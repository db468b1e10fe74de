/*
 * Runs the main window's one-time startup once it has loaded. The window stays hidden while the
 * browser framework is initialized, the third-party library reflection check runs, extensions are
 * loaded from a temporary snapshot of the extensions folder, the splitter widths are restored and
 * a package is opened or created. After that the window is shown. Follow-up work then runs:
 * offering to delete failed extensions, migrating extensions from the old folder, reading hub info
 * and templates, and binding the zoom slider. Most steps catch and log or show their own errors so
 * that startup continues. The auto-save check then always runs, and the window closes afterwards
 * only if the reflection dialog asked for a retry.
 */
namespace Obdenix.Designer
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Interop;
    using Application = System.Windows.Application;
    using Syncfusion.SfSkinManager;
    using Syncfusion.Windows.Shared;
    using Syncfusion.Windows.Tools.Controls;
    using Obdenix.ExtensionKit;
    using Obdenix.ExtensionKit.Hosting;
    using Obdenix.ExtensionKit.Hosting.Core;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.Core;
    using Obdenix.Designer.Helpers;
    using Versioning = Obdenix.Designer.Core.Versioning;
    using Obdenix.Designer.ViewModels;
    using Obdenix.Designer.Views;
    using System.Text;

    public partial class MainWindow
    {
        /// <summary>
        /// As an async void Loaded handler, every await uses ConfigureAwait(true), so the code
        /// after it resumes on the UI thread and can touch controls.
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The taskbar badge is attached only once, even if Loaded is raised again.
            if (_taskbarBadge == null)
            {
                _taskbarBadge = TaskbarInstanceBadge.Attach(this);
            }

            // The window stays collapsed until most setup is done and is made visible again
            // further down.
            MainWindow.Current.Visibility = Visibility.Collapsed;

            bool closeWindowAfterLoaded = false;

            try
            {
                try
                {
                    CleanupLocalCacheFolder();

                    // Each browser option falls back to false or null when there is no package or
                    // no Browser section.
                    var allowAllCertificates = ViewModel?.Package?.Browser?.AllowAllCertificates == true;
                    var userAgent = ViewModel?.Package?.Browser?.UserAgent;
                    var allowCrossPlatformUsage = ViewModel?.Package?.Browser?.AllowCrossPlatformUsage == true;
                    CefSharpHelper.Initialize(new ObdenixCefSharpSettings(allowAllCertificates , userAgent,allowCrossPlatformUsage));
                }
                catch (Exception exception)
                {
                    // A browser initialization failure only shows an error; the rest of startup
                    // still runs.
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio"), exception, false, false);
                }

                // Debug menus and the theme selector show only when the build reports itself as
                // debug (a null flag counts as false) and the debug-functions setting is on.
                if (Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() && SettingsHelper.ReadShowDebugFunctions())
                {
                    DebugGroup.Visibility = Visibility.Visible;
                    DebugMenuItems.Visibility = Visibility.Visible;
                    themes.Visibility = Visibility.Visible;
                }


                LogHelper.CreateEventSource();

                // The dialog appears only when the check fails and also returned at least one
                // entry; a failed check with no entries is ignored.
                if(!ReflectionChecks.CheckThirdPartyLibrariesForUsedHiddenMembers(out ReflectionCheckCollection reflectionCheckEntries) && reflectionCheckEntries.Count > 0)
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    // The splash screen is ended before the modal dialog opens.
                    App.SplashScreen?.LoadComplete();
#pragma warning restore CA1416 // Validate platform compatibility
                    //Activate the window to bring it to focus again, so the subwindow get able to give focus back to the mainwindow 
                    Current.Activate();
                    Current.Focus();
                    bool? retry = new ReflectionChecksDialog(reflectionCheckEntries) { Owner = this }.ShowDialog();

                    // Closing the dialog without confirming (false or null) lets startup carry on
                    // normally.
                    if(retry == true)
                    {
                        closeWindowAfterLoaded = true;
                        // Jumping ahead skips the rest of setup. The auto-save steps after the outer
                        // try still run, and then the window closes.
                        goto AfterSetup;
                    }
                }

                var extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();
                var extensionsFolderPathOld = FolderHelper.GetExtensionsOldFolderPath();

                IList<ExtensionCatalogEntry> notLoadedExtensions = null;

                try
                {
                    // A missing or unparsable setting falls back to a default: Trace for the host
                    // log level, Debug for the process level, 30000 for the ready timeout and
                    // false for the console. For example, a ReadyTimeout value of "30s" fails
                    // int.TryParse and gives 30000.
                    if (!Enum.TryParse(ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Host.Logging.MinimumLevel"], out ExtensionLogLevel hostMinimumLevel))
                    {
                        hostMinimumLevel = ExtensionLogLevel.Trace;
                    }

                    // Host-side extension log messages are written to the application's event log,
                    // with the level mapped to an event log entry type.
                    var extensionHostAppLog = new ExtensionLog().UseHostAppSink(
                        (level, message) => LogHelper.WriteToLog(message, level.ToEventLogEntryType()),
                        hostMinimumLevel);

                    ExtensionHostApplication.Current.Log = extensionHostAppLog;

                    if (!Enum.TryParse(ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.Logging.MinimumLevel"], out ExtensionLogLevel hostApplicationMinimumLevel))
                    {
                        hostApplicationMinimumLevel = ExtensionLogLevel.Debug;
                    }

                    ExtensionHostApplication.Current.MinimumLevel = hostApplicationMinimumLevel;

                    if (!int.TryParse(ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.ReadyTimeout"], out var hostReadyTimeout))
                    {
                        hostReadyTimeout = 30000;
                    }

                    ExtensionHostApplication.Current.ReadyTimeout = hostReadyTimeout;

                    if (!bool.TryParse(ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.ShowConsole"], out var hostShowConsole))
                    {
                        hostShowConsole = false;
                    }

                    ExtensionHostApplication.Current.ShowConsole = hostShowConsole;


                    // The fatal-error callback posts to this window's dispatcher, so the message
                    // box is shown on the UI thread whichever thread raises it.
                    ExtensionHostApplication.Current.ShowFatalErrorAction = (message, exception) =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MessageBoxHelper.ShowError(Current, ExceptionHelper.Format(message, exception));
                        });
                    };

                    ExtensionManager = new DesignerExtensionManager();

                    // Extensions are copied to a new random temp folder and loaded from that copy.
                    // Later steps here that delete, recreate or fill the real extensions folder
                    // therefore act on a folder other than the one the extensions were loaded
                    // from.
                    _extensionsSnapshotFolderPath = ExtensionPackageHelper.CreateRandomTempFolder();

                    //Task.Run do not use the normal global synchronization context, so it is running in threadpool Threads, this is where ConfigueAwait(true) comes into place
                    await Task.Run(() =>
                    {
                        CopyExtensionsFolderToSnapshot(extensionsFolderPath);
                    }).ConfigureAwait(true);

                    // The result lists the catalog entries that could not be loaded; it feeds the
                    // failed-extensions prompt below.
                    notLoadedExtensions = await ExtensionManager.LoadExtensionsFromPackageAsync(
                        _extensionsSnapshotFolderPath).ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    // On any failure here the error is only logged and notLoadedExtensions stays
                    // null, so the failed-extensions prompt is skipped.
                    LogHelper.Error(exception);
                }

                SettingsHelper.ReadSplittedGridValues(out string col1, out string col2);

                // Stored widths that are not integers fall back to 300 and 350; for example, col1
                // "280" with an empty col2 gives widths of 280 and 350.
                var isFirstSet = int.TryParse(col1, out int splitter1);
                var isSecondSet = int.TryParse(col2, out int splitter2);

                this.ExplorerGridColumn.Width = new GridLength(isFirstSet ? splitter1 : 300);
                this.PropertiesGridColumn.Width = new GridLength(isSecondSet ? splitter2 : 350);

                SfSkinManager.ApplyStylesOnApplication = true;

                // Only the first title bar button found is checked, and the help handler is
                // attached only if that button is the one named HelpButton.
                var control = this.FindDescendant(typeof(WindowTitleBarButton)) as WindowTitleBarButton;

                // Register events for the help button
                if (control != null && control.Name == "HelpButton")
                    control.Click += this.OnHelpCommandExecuted;

                string[] args = Environment.GetCommandLineArgs();

                // Arguments are scanned in order, including the executable path at index 0. Only
                // the first one ending in .pbmx or .pbfx (case-sensitive) is opened and added to
                // the recent files.
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i].EndsWith(".pbmx") || args[i].EndsWith(".pbfx"))
                    {
                        await this.ViewModel.CreateNewPackageAsync(args[i], null, true, null).ConfigureAwait(true);
                        this.ViewModel.AddRecentFile(args[i]);
                        break;
                    }
                }

                // If no file was given, or opening it left no package, an empty package is
                // created, the backstage is shown and the package is marked unchanged so it does
                // not count as edited.
                if (this.ViewModel.Package == null)
                {
                    this.ViewModel.CreateNewPackage();
                    this.ShowBackStage();
                    this.ViewModel.SetUnchanged();
                }

                this.ViewModel.RaisePropertyChanged("ApplicationTitle");

                CheckForGlobalCredentialsPassword();

                // Ready für die Darstellung
                InitializeDocumentTabs();

                // This is the point where the window collapsed at the start becomes visible.
                MainWindow.Current.Visibility = Visibility.Visible;
#pragma warning disable CA1416 // Validate platform compatibility
                App.SplashScreen?.LoadComplete();
#pragma warning restore CA1416 // Validate platform compatibility
                //Activate the window to bring it to focus again, so the subwindow get able to give focus back to the mainwindow
                Current.Activate();
                Current.Focus();

#pragma warning disable CA1416 // Validate platform compatibility
                if (notLoadedExtensions != null && notLoadedExtensions.Count > 0)
                {

                    foreach (var extension in notLoadedExtensions.ToArray())
                    {
                        notLoadedExtensions.Remove(extension);
                    }

                    if (notLoadedExtensions.Count > 0)
                    {
                        // Each failed extension goes on its own line as " - ID", with the
                        // wrong-target-version text in parentheses where that flag is set.
                        var messageBuilder = new StringBuilder(ResourcesHelper.GetValue("MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY"));

                        messageBuilder.AppendLine();
                        messageBuilder.AppendLine();

                        foreach (var extension in notLoadedExtensions)
                        {
                            messageBuilder.Append(" - ");
                            if(extension.WrongTargetVersion)
                                messageBuilder.AppendLine($"{extension.ID} ({ResourcesHelper.GetValue("MainWindow_Extension_WrongTargetVersion")})");
                            else
                                messageBuilder.AppendLine(extension.ID);
                        }

                        messageBuilder.AppendLine();

                        // Confirming deletes the whole extensions folder and recreates it empty,
                        // so every installed extension is removed, not only the failed ones.
                        if (MessageBoxHelper.Confirm(this, messageBuilder.ToString()))
                        {
                            await TaskRunner.RunOnCurrentThreadAsync(this,
                                ResourcesHelper.GetValue("MainWindow_DeletingExtensions"), () =>
                                {
                                    ExtensionPackageHelper.DeleteFolder(extensionsFolderPath);
                                    Directory.CreateDirectory(extensionsFolderPath);
                                    return Task.CompletedTask;
                                });
                        }
                    }
                }
#pragma warning restore CA1416 // Validate platform compatibility


                // Cleanup oda extensions
                if (!SettingsHelper.ReadDisableInternet())
                {
                    try
                    {
                        var installExtensions = true;

                        // Check if the \oda folder exists
                        if (!Directory.Exists(extensionsFolderPathOld))
                        {
                            installExtensions = false;
                        }
                        // Create the \oda-new folder if needed. Folder could already exists, due to other installed Extensions
                        else if (installExtensions && !Directory.Exists(extensionsFolderPath))
                        {
                            Directory.CreateDirectory(extensionsFolderPath);
                        }

                        // Check if the \oda folder has the "checked" file. In this case, do not install the files, because they could get dynamically added
                        if (installExtensions && !FolderHelper.IsCheckedFileAvailable(extensionsFolderPath, "checked"))
                        {
                            var installedExtensionsOld =
                                new ExtensionCatalog(extensionsFolderPathOld).ReadExtensionsFromFile();

                            // Copy the extensions from the \oda folder to the \oda-new folder
                            if (installedExtensionsOld == null || installedExtensionsOld.Length > 0)
                            {
                                var failed = false;

                                // Each install is blocked on in turn, so extensions are copied one
                                // after another. The local function is run through Task.Run, which
                                // puts the blocking work on a thread-pool thread.
                                void CopyExtensions()
                                {
                                    if (installedExtensionsOld != null)
                                        foreach (var extension in installedExtensionsOld)
                                        {
                                            // Each extension's files stand in a folder named by its
                                            // ID; installing from there copies them into the
                                            // current folder and enters them in its catalog.
                                            ExtensionPackageHelper.InstallExtensionFromFolderAsync(
                                                Path.Combine(extensionsFolderPathOld, extension.ID), extension).GetAwaiter().GetResult();
                                        }
                                }

                                var taskRunnerResult = await TaskRunner.RunOnCurrentThreadAsync(this,
                                    ResourcesHelper.GetValue("MainWindow_UpdatingOldExtensions"),
                                    (_, _) => Task.Run(CopyExtensions));

                                // Any exception from the copy is routed through the result's
                                // Handle call rather than reaching the surrounding catch.
                                taskRunnerResult.Handle(() => { failed = true; }, true, true, true, false);

                                // Focus is returned to the main window after the progress display
                                // has closed.
                                Current.Focus();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        LogHelper.Error(exception);
                    }
                }

                ViewModel.ObdenixHubInfo = ObdenixHUBHelper.ReadObdenixHUBInfo("HUBInfo.pbcx");
                // The hub connection check is not awaited, so the remaining setup goes on without
                // waiting for it.
                CheckHubConnectionAsync();

                LoadTemplates();

                // The two-way binding with a PropertyChanged trigger keeps the slider and the
                // designer's ContentScale in step in both directions: moving the slider zooms, and
                // zooming moves the slider.
                var zoomAndPanControlBinding = new Binding("ContentScale")
                {
                    Source = Designer.ZoomAndPanControl,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                BindingOperations.SetBinding(this.ZoomSlider, RangeBase.ValueProperty, zoomAndPanControlBinding);

                //Show DataUsage Dialog if the error feedback setting is not initialized
                if (!SettingsHelper.IsErrorFeedbackFlagInitialized())
                {
                    // The dialog is modal, so startup waits here until the user answers.
                    new ErrorFeedbackConfirmationDialog { Owner = this }.ShowDialog();
                }

                ScreensQuickAccessControl.IsDesignerLoadedAndShown = true;
                
            }
            catch (Exception exception)
            {
                // Any other setup error is shown, and control still falls through to the auto-save
                // steps below.
                MessageBoxHelper.ShowError(this, exception);
            }

            // Reached after normal setup, after a caught error and after the retry jump alike; the
            // auto-save check is awaited before auto-save is started.
            AfterSetup:
            await CheckIfAutoSavedFileExists();
            InitializeAutoSave();

            // Only the retry path from the reflection dialog sets this flag, so the window closes
            // only in that case.
            if (closeWindowAfterLoaded)
            Close();
        }
    }
}
