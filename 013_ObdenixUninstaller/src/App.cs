#pragma warning disable 1591

namespace Obdenix.Uninstaller {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : global::System.Windows.Application {
        /// <summary>Whether the uninstaller was launched with --silent or -s.</summary>
        public static bool Silent { get; private set; }
        /// <summary>
        /// Loaded at most once from the embedded manifest and then reused; nothing here resets it.
        /// </summary>
        private static global::ZalveLix.Tasks.Models.ManifestInfo _setupInfo;
        private static global::System.String _productName;

        /// <summary>
        /// Product name from uninstall.json;
        /// falls back to the embedded manifest.json value.
        /// </summary>
        public static global::System.String ProductName {
            get {
                // A null value means "not resolved yet", so an empty or missing appName triggers a
                // retry on the next access only if the fallback also gives null.
                if (_productName == null) {
                    // Any read or parse failure is swallowed so the window title and page text can
                    // still be built from the embedded manifest.
                    try {
                        var exeDir = global::System.IO.Path.GetDirectoryName(
                            global::System.Environment.ProcessPath);
                        var manifestPath = global::System.IO.Path.Combine(exeDir, "uninstall.json");
                        if (global::System.IO.File.Exists(manifestPath)) {
                            using var doc = global::System.Text.Json.JsonDocument.Parse(
                                global::System.IO.File.ReadAllText(manifestPath));
                            if (doc.RootElement.TryGetProperty("appName", out var nameEl)) {
                                var name = nameEl.GetString();
                                if (!global::System.String.IsNullOrEmpty(name))
                                    _productName = name;
                            }
                        }
                    } catch {
                        // Fall through to embedded manifest
                    }
                    // Reached both when uninstall.json is absent and when it has no usable
                    // appName.
                    _productName ??= SetupInfo.ProductName;
                }
                return _productName;
            }
        }

        /// <summary>Product version from the embedded manifest.json.</summary>
        public static global::System.String ProductVersion => SetupInfo.ProductVersion;

        /// <summary>The user's answer to the data folder prompt, acted on once the uninstall is done.</summary>
        public static bool RemoveDataFolder { get; set; }

        public static global::ZalveLix.Tasks.Models.ManifestInfo SetupInfo {
            get {
                if (_setupInfo is null) {
                    _setupInfo = global::ZalveLix.Tasks.Models.ManifestInfo
                        .LoadFromEmbeddedResource(
                            global::System.Reflection.Assembly.GetExecutingAssembly(),
                            "Obdenix.Uninstaller.manifest.json");
                }
                return _setupInfo;
            }
        }
        
        private void Application_Startup(object sender, global::System.Windows.StartupEventArgs e) {
            // Only exact flags count, ignoring case; "--silent=true" or "/s" leave the interactive
            // window path.
            Silent = global::System.Linq.Enumerable.Any(e.Args,
                a => a.Equals("--silent", global::System.StringComparison.OrdinalIgnoreCase) ||
                     a.Equals("-s", global::System.StringComparison.OrdinalIgnoreCase));

            // Silent mode never creates a window, so shutdown here is driven only by the explicit
            // Shutdown calls.
            if (Silent) {
                RunSilentUninstall();
                return;
            }

            new global::Obdenix.Uninstaller.Windows.MainWindow().Show();
        }

        /// <summary>
        /// This is async void, so any exception that escapes the try would crash the process; the
        /// catch keeps the exit code at -1 instead.
        /// </summary>
        private async void RunSilentUninstall() {
            try {
                var uninstallJsonPath = global::System.IO.Path.Combine(
                    global::System.IO.Path.GetDirectoryName(global::System.Environment.ProcessPath),
                    "uninstall.json");

                // Exit code -1 signals failure to the launching process; 0 is used only after a
                // full removal.
                if (!global::System.IO.File.Exists(uninstallJsonPath)) {
                    Shutdown(-1);
                    return;
                }

                // A manifest with components (the Hub's) runs the ones the component page would
                // have checked: the required ones and those selected by default.
                var manifest = global::Obdenix.HUB.Setup.Shared.Services.UninstallManifestCompatibility
                    .Load(uninstallJsonPath, ProductVersion).Manifest;
                var uninstaller = manifest is null ? null : global::ZalveLix.Tasks.Builders.SetupBuilder
                    .FromUninstallManifest(manifest, manifest.Components.FindAll(c => c.DefaultSelected).ConvertAll(c => c.Id));

                if (uninstaller is null) {
                    Shutdown(-1);
                    return;
                }

                // A default progress reporter and no cancellation token mean silent removal runs
                // to completion or throws.
                await uninstaller.ExecuteAsync(
                    default(global::System.IProgress<global::ZalveLix.Tasks.Models.SetupProgress>),
                    global::System.Threading.CancellationToken.None);

                // Launch deferred cleanup: end this process, delete leftovers
                LaunchDeferredCleanup();

                // The cleanup process force-ends this PID a moment later anyway, so the exit code
                // may not be the one observed.
                Shutdown(0);
            } catch {
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Launches a detached cmd process that ends the uninstaller,
        /// then deletes the remaining install directory.
        /// </summary>
        private static void LaunchDeferredCleanup() {
            try {
                var uninstallJsonPath = global::System.IO.Path.Combine(
                    global::System.IO.Path.GetDirectoryName(global::System.Environment.ProcessPath),
                    "uninstall.json");

                if (!global::System.IO.File.Exists(uninstallJsonPath))
                    return;

                // Reads uninstall.json a second time, independent of the copy read by ProductName.
                using var doc = global::System.Text.Json.JsonDocument.Parse(
                    global::System.IO.File.ReadAllText(uninstallJsonPath));

                // Read install path from the manifest variables
                var installPath = string.Empty;
                if (doc.RootElement.TryGetProperty("variables", out var vars) &&
                    vars.TryGetProperty("InstallPath", out var pathVar))
                    installPath = pathVar.GetString();

                // Without a path there is nothing to delete, and an empty quoted path would hand
                // rd an empty argument.
                if (string.IsNullOrEmpty(installPath))
                    return;

                // Refuse paths that could break out of the quoted cmd argument
                if (installPath.IndexOfAny(new[] { '"', '%', '\r', '\n' }) >= 0)
                    return;

                // This PID is passed to taskkill so the cleanup script can end the uninstaller,
                // which lives inside the folder being deleted.
                var pid = global::System.Environment.ProcessId;

                // cmd script:
                // 1. End the uninstaller process
                // 2. Wait, then delete the install directory
                // 3. Wait again and retry the delete for files still in use
                var cmdArgs = $"/C \"taskkill /PID {pid} /F >nul 2>&1 " +
                    $"& ping localhost -n 5 >nul " +
                    $"& rd /s /q \"{installPath}\" 2>nul " +
                    $"& ping localhost -n 3 >nul " +
                    $"& rd /s /q \"{installPath}\" 2>nul\"";

                // UseShellExecute false with CreateNoWindow runs cmd hidden; the child keeps
                // running after this process exits.
                global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo {
                    FileName = "cmd.exe",
                    Arguments = cmdArgs,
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
