/*
 * Shows the page that confirms a finished uninstall. When the user clicks Close or Finish, it
 * starts a detached cmd process that deletes the install directory, then shuts the application
 * down. The cleanup reads InstallPath from the uninstall.json next to the executable, so that file
 * must still be there when a button is clicked. From then on the cmd script works on its own: it
 * ends this process, restarts Explorer and deletes the leftovers.
 */
#pragma warning disable 1591

namespace Obdenix.Uninstaller.Pages {
    
    
    /// <summary>
    /// FinishedPage
    /// </summary>
    public partial class FinishedPage : global::System.Windows.Controls.Page, global::System.Windows.Markup.IComponentConnector {
        public FinishedPage() {
            InitializeComponent();
            // The version comes from the embedded manifest, while ProductName reads uninstall.json
            // first and falls back to that same manifest.
            versionLabel.Content = "Version " + global::Obdenix.Uninstaller.App.SetupInfo.Version;
            successText.Text = "The " + global::Obdenix.Uninstaller.App.ProductName + " has been successfully uninstalled.";
        }

        private void CloseButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            // Cleanup starts before Shutdown because the script ends this process by its ID. If
            // the process has already exited, taskkill fails and its output is discarded.
            LaunchDeferredCleanup();
            global::System.Windows.Application.Current.Shutdown();
        }

        private void FinishButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            LaunchDeferredCleanup();
            global::System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Launches a detached cmd process that ends this process, restarts explorer,
        /// then deletes the install directory and its parent directory if empty.
        /// </summary>
        private static void LaunchDeferredCleanup() {
            // Any failure is swallowed, such as malformed JSON or a process that cannot start, so
            // clicking a button never throws. In that case the install directory simply stays in
            // place.
            try {
                var uninstallJsonPath = global::System.IO.Path.Combine(
                    global::System.IO.Path.GetDirectoryName(global::System.Environment.ProcessPath),
                    "uninstall.json");

                if (!global::System.IO.File.Exists(uninstallJsonPath))
                    return;

                using var doc = global::System.Text.Json.JsonDocument.Parse(
                    global::System.IO.File.ReadAllText(uninstallJsonPath));

                // A missing variables.InstallPath key, or a JSON null there, leaves the path empty
                // and the method returns without deleting anything.
                var installPath = string.Empty;
                if (doc.RootElement.TryGetProperty("variables", out var vars) &&
                    vars.TryGetProperty("InstallPath", out var pathVar))
                    installPath = pathVar.GetString();

                if (string.IsNullOrEmpty(installPath))
                    return;

                // Refuse paths that could break out of the quoted cmd argument
                if (installPath.IndexOfAny(new[] { '"', '%', '\r', '\n' }) >= 0)
                    return;

                var pid = global::System.Environment.ProcessId;
                // The parent of C:\Programs\Vendor\App is C:\Programs\Vendor. The final rd has no
                // /s, so it removes that folder only when it is already empty.
                var parentDir = global::System.IO.Path.GetDirectoryName(installPath);

                // Kill explorer, restart it, then delete files
                var cmdArgs = $"/C \"taskkill /PID {pid} /F >nul 2>&1 " +
                    $"& taskkill /F /IM explorer.exe >nul 2>&1 " +
                    $"& ping localhost -n 3 >nul " +
                    $"& start explorer.exe " +
                    $"& ping localhost -n 3 >nul " +
                    $"& rd /s /q \"{installPath}\" 2>nul " +
                    $"& ping localhost -n 3 >nul " +
                    $"& rd /s /q \"{installPath}\" 2>nul " +
                    $"& ping localhost -n 2 >nul " +
                    $"& rd \"{parentDir}\" 2>nul\"";

                // Steps are joined with &, so each runs even when the one before fails. Each ping
                // localhost -n N waits about N-1 seconds. The first rd therefore runs about four
                // seconds after Explorer is ended, the retry about two seconds later, and the
                // parent removal about a second after that.
                global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo {
                    // The temp folder is the working directory so that cmd does not hold the
                    // install directory open as its current directory, which would stop rd from
                    // removing it.
                    FileName = "cmd.exe",
                    Arguments = cmdArgs,
                    WorkingDirectory = global::System.IO.Path.GetTempPath(),
                    CreateNoWindow = true,
                    UseShellExecute = false
                });
            } catch {
                // Best effort
            }
        }
    }
}

#pragma warning restore 1591
