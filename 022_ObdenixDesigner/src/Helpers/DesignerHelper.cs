/*
 * Updates the designer by downloading its installer and starting it elevated, in two modes. The
 * interactive path, used by both public update methods with a null or "master" branch, reads the
 * online version and asks about unsaved package changes. It then saves temp files to the hub and
 * downloads with a progress dialog through TaskRunner. Finally it saves the UI state, stops other
 * Obdenix.Runtime processes, starts the installer and shuts the application down.
 * SilentUpdateAsync runs the same steps without UI, writing to console and log, and ends the
 * process with exit code 0 or 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.Helpers;

internal static class DesignerHelper
{
    /// <summary>
    /// Uses the null branch, the only case where an equal online version stops the update with a
    /// "no update" message.
    /// </summary>
    public static Task UpdateDesignerAsync(Window owner)
    {
        return UpdateDesignerFromBranchAsync(owner, null);
    }

    /// <summary>
    /// Passes "master", which skips the version equality check, so the release installer is fetched
    /// even when the versions match.
    /// </summary>
    public static Task UpdateDesignerToReleaseAsync(Window owner)
    {
        return UpdateDesignerFromBranchAsync(owner, "master");
    }

    private static async Task UpdateDesignerFromBranchAsync(Window owner, string branch)
    {
        var versionFileUri = Constants.GetVersionFileUri(branch);
        var updateDesignerUri = Constants.GetUpdateDesignerUri(branch);

        ProductVersion onlineVersion = null;
        // Any failure while reading or parsing the version file shows a dialog with a download
        // link and ends the update.
        try
        {
            onlineVersion = VersionHelper.ReadDesignerVersion(await RestHelper.ReadFileAsync(versionFileUri).ConfigureAwait(true));
        }
        catch
        {
            var linkDialog = new LinkDialog(ResourcesHelper.GetValue("_General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne"), ResourcesHelper.GetValue("_General_Download"), ResourcesHelper.GetValue("_General_Download"), updateDesignerUri, LinkDialog.MessageBoxType.Error) { Owner = owner };
            linkDialog.Show();
            return;
        }

        var currentVersion = Core.Versioning.CurrentVersion.Version;
        if (branch == null && currentVersion.Equals(onlineVersion))
        {
            MessageBoxHelper.Show(owner, ResourcesHelper.GetValue("DesignerHelper_NoUpdateAvailable_"));
            return;
        }

        // Stops if the user declines the prompt about the current package; temp files go to the
        // hub only after that.
        if (!await MainWindow.Current.ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true))
        {
            return;
        }

        MainWindow.Current.SaveTempFilesToHub();

        // Set inside the task and read in the result callback; only a fully written download sets
        // it to true.
        var updateSuccessful = false;

        var result = await TaskRunner.RunAsync(owner, ResourcesHelper.GetValue("DesignerHelper_UpdatingObdenixDesigner_"), async (progress, cancellationToken) =>
        {
            await Task.Delay(300, cancellationToken).ConfigureAwait(true);

            var uri = updateDesignerUri;
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // the temp file, not buffered whole. A non-success status throws MessageException,
                // which the catch below does not handle, so it reaches TaskRunner's result.
                using (var http = await ((HttpClient)HttpClientSingleton.Instance).GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(true))
                {
                    if (!http.IsSuccessStatusCode)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("DesignerHelper_UpdateFailed"));
                    }

                    var totalBytes = http.Content.Headers.ContentLength;

                    using (var input = await http.Content.ReadAsStreamAsync().ConfigureAwait(true))
                    {
                        using (var output = File.Create(Path.Combine(Path.GetTempPath(), "ObdenixDesignerSetup.exe")))
                        {
                            // The stream is read in 81,920-byte chunks. Progress is bytes read
                            // over Content-Length times 100: 40,960 of 163,840 reports 25. Without
                            // a known positive length, only the final 100 is reported.
                            var buffer = new byte[81920];
                            long totalRead = 0;
                            int read;

                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(true)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(true);

                                totalRead += read;

                                if (totalBytes.HasValue && totalBytes.Value > 0)
                                {
                                    progress.ReportProgress(totalRead / (double)totalBytes.Value * 100);
                                }
                            }
                        }
                    }

                    progress.ReportProgress(100);

                    updateSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                // Only network errors are handled here, showing the download-link dialog on the UI
                // thread through the dispatcher. Any other exception, cancellation included, is
                // rethrown.
                if (ex is System.Net.WebException || ex is HttpRequestException)
                {
                    updateSuccessful = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var linkDialog = new LinkDialog(ResourcesHelper.GetValue("_General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne"), ResourcesHelper.GetValue("_General_Download"), ResourcesHelper.GetValue("_General_Download"), uri, LinkDialog.MessageBoxType.Error) { Owner = owner };
                        linkDialog.Show();
                    });
                }
                else
                {
                    throw;
                }
            }
        }).ConfigureAwait(true);

        // Does nothing unless the download finished. After saving UI state it kills every process
        // named Obdenix.Runtime except the current one.
        result.Handle(() =>
        {
            if (!updateSuccessful)
            {
                return;
            }

            BeforeCloseApplication();

            var runtime = Process.GetProcesses().Where(pr => pr.ProcessName == "Obdenix.Runtime");

            foreach (var process in runtime)
            {
                if (process.Id != Process.GetCurrentProcess().Id)
                {
                    process.Kill();
                }
            }

            if (result.IsCompleted)
            {
                string exePath = Path.Combine(Path.GetTempPath(), "ObdenixDesignerSetup.exe");
                // The install path is the parent of the folder holding the executing assembly: an
                // assembly in X\bin gives X.
                string installPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString();
                string command = $"-Update True -InstallPath \"{installPath}\"";

                try
                {
                    // Verb runas with UseShellExecute asks Windows for elevation. If this start
                    // throws, for example when the elevation prompt is declined, one retry runs
                    // without arguments, then the error goes to a message box. Shutdown follows in
                    // every case.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        Arguments = command,
                        UseShellExecute = true,
                        Verb = "runas"
                    });
                }
                catch
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = exePath,
                            UseShellExecute = true,
                            Verb = "runas"
                        });
                    }
                    catch (Exception selfElevateEx)
                    {
                        MessageBox.Show($"Fehler beim Starten des Installers: {selfElevateEx.Message}");
                    }
                }

                Application.Current.Shutdown();
            }
        });
    }

    /// <summary>
    /// Non-interactive update with no prompts and no state saving. Every outcome ends the process
    /// with Environment.Exit. The code is 0 when already current (null branch only) or once the
    /// installer has started, and 1 on a failed download status or any exception.
    /// </summary>
    public static async Task SilentUpdateAsync(string branch)
    {
        try
        {
            Console.WriteLine("Checking for updates...");
            LogHelper.Info("Silent update: Checking for updates...");

            var versionFileUri = Constants.GetVersionFileUri(branch);
            var updateDesignerUri = Constants.GetUpdateDesignerUri(branch);

            var onlineVersion = VersionHelper.ReadDesignerVersion(await RestHelper.ReadFileAsync(versionFileUri).ConfigureAwait(false));
            var currentVersion = Core.Versioning.CurrentVersion.Version;

            Console.WriteLine($"Current version: {currentVersion}, Latest version: {onlineVersion}");
            LogHelper.Info($"Silent update: Current version: {currentVersion}, Latest version: {onlineVersion}");

            if (branch == null && currentVersion.Equals(onlineVersion))
            {
                Console.WriteLine("Already up to date.");
                LogHelper.Info("Silent update: Already up to date.");
                Environment.Exit(0);
                return;
            }

            Console.WriteLine("Downloading update...");
            LogHelper.Info("Silent update: Downloading update...");

            using (var response = await ((HttpClient)HttpClientSingleton.Instance).GetAsync(updateDesignerUri).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"Update failed: Download returned {response.StatusCode}");
                    LogHelper.Error($"Silent update: Download failed with status {response.StatusCode}");
                    Environment.Exit(1);
                    return;
                }

                // The whole installer is read into memory, then written to the same temp file the
                // interactive path uses.
                var fileBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var exePath = Path.Combine(Path.GetTempPath(), "ObdenixDesignerSetup.exe");
                using (var stream = new MemoryStream(fileBytes))
                using (var fileStream = File.Create(exePath))
                {
                    await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                }

                Console.WriteLine("Starting installer...");
                LogHelper.Info("Silent update: Starting installer...");

                var installPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString();
                // Same arguments as the interactive path, plus -Silent True.
                var command = $"-Silent True -Update True -InstallPath \"{installPath}\"";

                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = command,
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Process.Start(startInfo);
                Console.WriteLine("Update started successfully.");
                LogHelper.Info("Silent update: Installer started successfully.");
                Environment.Exit(0);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Update failed: {ex.Message}");
            LogHelper.Error("Silent update failed", ex);
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Skipped entirely after an unhandled-exception shutdown. Otherwise, inside window.TryRun, it
    /// stores the explorer and properties column widths, the window size and position and the
    /// opened menu items. It then deletes the current temp package folder.
    /// </summary>
    public static void BeforeCloseApplication()
    {
        var window = MainWindow.Current;
        if (App.UnhandledExceptionShutdown)
        {
            return;
        }

        window.TryRun(() =>
        {
            SettingsHelper.SaveSplittedGridValues(window.ExplorerGridColumn.Width.ToString(), window.PropertiesGridColumn.Width.ToString());
            SettingsHelper.SaveWindowSizeAndPosition(window);

            var controlMenu = window.FindName("ControlMenu") as StackPanel;
            SettingsHelper.SaveOpendMenuItems(controlMenu);

            window.ViewModel.DeleteCurrentTempPackageFolder();
        });
    }
}
