/*
 * Builds the final success page. On construction it resolves the Hub URL, renders a bullet summary
 * of what the wizard state records as done, then tries to open that URL in the default browser.
 * The port comes from the Kestrel "Http" endpoint in the installed appsettings.json when that can
 * be read, otherwise from the state's HubHttpPort, otherwise 20588. No URL is produced when
 * neither the program files nor the service were chosen. The summary also includes a migration
 * text built from the state, a pending old folder read from the uninstall manifest, and whether an
 * SMB share points at the old Hub folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Pages
{
    public partial class InstallationFinishedPage : Page
    {
        public InstallationFinishedPage()
        {
            InitializeComponent();
            // The URL is resolved once and passed to both the summary and the browser, so the
            // address shown and the address opened always match.
            var hubUrl = ResolveHubBrowseUrl();
            SummaryText.Text = BuildSummary(hubUrl);
            OpenHubInBrowser(hubUrl);
        }

        /// <summary>
        /// Pick the URL the operator will actually land on. Reads the configured
        /// HTTP port off the Hub's appsettings.json and falls back to HubHttpPort
        /// in the state, then to 20588.
        /// </summary>
        private static string? ResolveHubBrowseUrl()
        {
            // Returns null when neither the program files nor the service were chosen;
            // OpenHubInBrowser then returns without doing anything.
            if (!App.State.InstallObdenixHub && !App.State.ConfigureHubService)
            {
                return null;
            }

            try
            {
                var installPath = App.State.InstallPath;
                if (!string.IsNullOrEmpty(installPath))
                {
                    var endpoints = KestrelConfigReader.TryRead(Path.Combine(installPath, "appsettings.json"), "Http");
                    if (!string.IsNullOrEmpty(endpoints?.HttpPort))
                    {
                        return $"http://localhost:{endpoints!.HttpPort}";
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while reading the config is logged and handled like a missing
                // port, so the page still gets a URL.
                LogService.LogWarning($"Could not read the Hub's configured port; using the plan value: {ex.Message}");
            }

            var port = string.IsNullOrWhiteSpace(App.State.HubHttpPort) ? "20588" : App.State.HubHttpPort;
            return $"http://localhost:{port}";
        }

        /// <summary>
        /// Open the Hub in the browser Windows associates with the scheme
        /// (UseShellExecute resolves the default handler). Any failure is
        /// non-fatal — the page already shows the URL.
        /// </summary>
        private static void OpenHubInBrowser(string? hubUrl)
        {
            if (string.IsNullOrEmpty(hubUrl))
            {
                return;
            }

            try
            {
                // Passing a URL as FileName with UseShellExecute set lets the shell choose the
                // registered handler; without it, Process.Start would try to run the URL as an
                // executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = hubUrl,
                    UseShellExecute = true,
                });
                LogService.Log($"Opened Hub in browser: {hubUrl}");
            }
            catch (System.Exception ex)
            {
                LogService.LogWarning($"Could not open the Hub in the browser: {ex.Message}");
            }
        }

        private static string BuildSummary(string? hubUrl)
        {
            var sb = new StringBuilder();
            if (App.State.InstallObdenixHub && !string.IsNullOrEmpty(App.State.InstallPath))
            {
                sb.AppendLine("• Hub installed at " + App.State.InstallPath);
            }
            if (App.State.InstallObdenixHubApi && !string.IsNullOrEmpty(App.State.ApiInstallPath))
            {
                sb.AppendLine("• Public API installed at " + App.State.ApiInstallPath);
            }
            if (App.State.ConfigureDatabase && !string.IsNullOrEmpty(App.State.DatabaseName))
            {
                sb.AppendLine("• Database '" + App.State.DatabaseName + "' configured on " + App.State.DatabaseServerName);
            }
            if (App.State.ConfigureHubService)
            {
                // hubUrl cannot be null here, because ResolveHubBrowseUrl returns null only when
                // ConfigureHubService is false, so the literal fallback is never used.
                sb.AppendLine("• Hub running as Windows service 'Obdenix Hub' at " + (hubUrl ?? "http://localhost:20588"));
                if (App.State.HubHttpsEnabled)
                {
                    sb.AppendLine("• Hub HTTPS enabled on https://localhost:" + App.State.HubHttpsPort);
                }
            }
            if (App.State.ConfigureApiService)
            {
                sb.AppendLine("• API running as Windows service 'Obdenix Hub API' on port " + App.State.ApiHttpPort);
                if (App.State.ApiHttpsEnabled)
                {
                    sb.AppendLine("• API HTTPS enabled on port " + App.State.ApiHttpsPort);
                }
            }
            // A backup path is listed whenever one is set, whichever steps were chosen.
            if (!string.IsNullOrEmpty(App.State.DatabaseBackupPath))
            {
                sb.AppendLine("• Pre-update database backup: " + App.State.DatabaseBackupPath);
            }

            // When Build returns null, the migration block and its log entry are both skipped.
            var migration = MigrationSummary.Build(
                App.State.HubMigrateFromPath, App.State.ApiMigrateFromPath,
                App.State.InstallPath, App.State.ApiInstallPath,
                DefaultPaths.DefaultDataRoot,
                App.State.RemoveOldFolders, PendingOldFolderIfAny(), OldFolderHadShareOrAcl(),
                App.State.HubDataMigrateFromPath);
            if (migration != null)
            {
                sb.AppendLine();
                sb.AppendLine(migration);
                LogService.Log(migration);
            }

            // LogFilePath resolves the active log file.
            sb.AppendLine();
            // The log path always ends the summary, after a blank line.
            sb.Append("Setup log: ").Append(LogService.LogFilePath);
            return sb.ToString();
        }

        /// <summary>The old folder awaiting cleanup, if one is still on disk.</summary>
        private static string? PendingOldFolderIfAny()
        {
            try
            {
                // The value counts only if it names a directory that still exists on disk. Any
                // read failure yields null, which is treated as no pending folder.
                var manifest = Tasks.PreviousManifestVariable.For(
                    Path.Combine(App.State.InstallPath ?? string.Empty, "Uninstall", "uninstall.json"), "PendingOldFolder");
                return !string.IsNullOrWhiteSpace(manifest) && Directory.Exists(manifest) ? manifest : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when an SMB share points at the old Hub folder or a folder beneath it.
        /// </summary>
        private static bool OldFolderHadShareOrAcl()
        {
            try
            {
                var oldFolder = App.State.HubMigrateFromPath;
                if (string.IsNullOrWhiteSpace(oldFolder))
                {
                    return false;
                }
                // Trailing backslashes are trimmed on both sides, so "C:\Hub\" and "C:\Hub"
                // compare equal. The added "\\" in the prefix test stops "C:\Hub2" from matching
                // "C:\Hub".
                var normalizedOld = oldFolder.TrimEnd('\\');

                // Each value under the Shares key is a multi-string of key=value lines. Only the
                // line starting with "Path=" is checked, and Substring(5) removes that prefix. A
                // missing key or any exception yields false.
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Shares");
                if (key is not null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        if (key.GetValue(name) is string[] lines
                            && lines.Any(l => l.StartsWith("Path=", System.StringComparison.OrdinalIgnoreCase)
                                && (l.Substring(5).TrimEnd('\\').Equals(normalizedOld, System.StringComparison.OrdinalIgnoreCase)
                                    || l.Substring(5).TrimEnd('\\').StartsWith(normalizedOld + "\\", System.StringComparison.OrdinalIgnoreCase))))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown with no argument exits with code 0, unlike the failure page's -1.
            Application.Current.Shutdown();
        }
    }
}
