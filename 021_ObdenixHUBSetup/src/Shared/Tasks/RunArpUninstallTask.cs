using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Shared.Tasks
{
    /// <summary>
    /// Runs the native uninstaller of another installed product, resolved through its
    /// Windows "Apps and features" registration: the product is found by its display name and its own
    /// registered uninstaller is run.
    /// </summary>
    /// <remarks>
    /// <para>The uninstaller runs from the registered <c>QuietUninstallString</c> when the product
    /// offers one. When only the interactive <c>UninstallString</c> is registered, the task falls back
    /// to it: with <see cref="QuietOnly"/> false the product's UI runs; with it true the product is
    /// skipped rather than popped onto the screen mid-install.</para>
    /// </remarks>
    public class RunArpUninstallTask : ISetupTask
    {
        /// <summary>Wildcard pattern matched against each entry's <c>DisplayName</c> (case-insensitive).</summary>
        public string DisplayNamePattern { get; set; } = string.Empty;

        /// <summary>
        /// When true, only a silent <c>QuietUninstallString</c> runs; a product that only registers an
        /// interactive uninstaller is skipped, so no second installer UI appears mid-install.
        /// Default false runs whatever is found.
        /// </summary>
        public bool QuietOnly { get; set; }

        /// <summary>
        /// Arguments appended to an interactive-only <c>UninstallString</c>, which does not expose them
        /// through the registry. Should carry a silent/wait switch accepted by that product's
        /// uninstaller. Ignored when a <c>QuietUninstallString</c> is used.
        /// </summary>
        public string ExtraArguments { get; set; } = string.Empty;

        /// <summary>Upper bound on how long the uninstall may run before it is killed.</summary>
        public int TimeoutSeconds { get; set; } = 1800;

        /// <inheritdoc />
        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            var pattern = context.Resolve(DisplayNamePattern);
            // An empty pattern would only match empty names, so the task does nothing.
            if (string.IsNullOrWhiteSpace(pattern)) return;

            var command = FindUninstallCommand(pattern, out var isQuiet);
            if (string.IsNullOrWhiteSpace(command))
            {
                progress?.Report(new TaskProgress { Message = $"No installed product matches '{pattern}' — nothing to uninstall." });
                return;
            }
            // This check must run before ExtraArguments is appended, because it depends on which
            // registry string was found.
            if (QuietOnly && !isQuiet)
            {
                progress?.Report(new TaskProgress { Message = $"'{pattern}' offers no silent uninstall — skipping (would require a UI)." });
                return;
            }

            if (!isQuiet && !string.IsNullOrWhiteSpace(ExtraArguments))
            {
                // The extra arguments go only onto the interactive string; a quiet string is run
                // exactly as registered.
                command = $"{command} {context.Resolve(ExtraArguments)}";
            }

            progress?.Report(new TaskProgress { Message = $"Uninstalling '{pattern}'..." });
            try
            {
                // Hand the registered uninstall string to cmd inside one outer pair of quotes, which
                // /s strips: the string itself carries its own quotes.
                var psi = new ProcessStartInfo { FileName = "cmd.exe", Arguments = "/s /c \"" + command + "\"", UseShellExecute = false, CreateNoWindow = true };
                using var process = Process.Start(psi);
                // The timeout starts only once the process has started. If the caller cancels, the
                // process is killed too, without a message.
                if (process == null) return;
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(TimeSpan.FromSeconds(TimeoutSeconds));
                try { await process.WaitForExitAsync(cts.Token).ConfigureAwait(false); }
                catch (OperationCanceledException) { try { if (!process.HasExited) process.Kill(true); } catch { /* best-effort */ } }
            }
            catch (Exception ex)
            {
                progress?.Report(new TaskProgress { Message = $"Uninstall of '{pattern}' failed: {ex.Message}" });
            }
        }

        /// <summary>
        /// Scans the 64- and 32-bit Uninstall registry views for the first entry whose
        /// <c>DisplayName</c> matches <paramref name="wildcardPattern"/>. Prefers a
        /// <c>QuietUninstallString</c>; falls back to an interactive <c>UninstallString</c> and reports
        /// whether the found command is silent through <paramref name="quiet"/>. Returns null when
        /// nothing matches.
        /// </summary>
        internal static string? FindUninstallCommand(string wildcardPattern, out bool quiet)
        {
            quiet = false;
            var regex = WildcardToRegex(wildcardPattern);

            // The 64-bit view is searched first, so its match wins over a 32-bit entry with the
            // same name.
            foreach (var (hive, view) in new[]
            {
                (RegistryHive.LocalMachine, RegistryView.Registry64),
                (RegistryHive.LocalMachine, RegistryView.Registry32),
            })
            {
                try
                {
                    using var root = RegistryKey.OpenBaseKey(hive, view);
                    using var uninstall = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                    if (uninstall == null) continue;

                    foreach (var sub in uninstall.GetSubKeyNames())
                    {
                        using var entry = uninstall.OpenSubKey(sub);
                        if (entry?.GetValue("DisplayName") is not string displayName) continue;
                        // The first match is used even when several products match the pattern.
                        if (!regex.IsMatch(displayName)) continue;

                        if (entry.GetValue("QuietUninstallString") is string quietCmd && !string.IsNullOrWhiteSpace(quietCmd))
                        {
                            quiet = true;
                            return quietCmd;
                        }
                        // An entry with neither string is passed over, and the scan moves on to
                        // later entries.
                        if (entry.GetValue("UninstallString") is string cmd && !string.IsNullOrWhiteSpace(cmd)) return cmd;
                    }
                }
                catch
                {
                    // Best-effort — skip this registry view and try the other.
                }
            }
            return null;
        }

        /// <summary>
        /// Translates a case-insensitive wildcard (<c>*</c>, <c>?</c>) into a
        /// <see cref="Regex"/> anchored to the whole display name.
        /// </summary>
        private static Regex WildcardToRegex(string pattern)
        {
            // Escaping first keeps literal characters such as '.' or '(' from acting as regex
            // syntax. Only the escaped * and ? become wildcards.
            var escaped = Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".");
            return new Regex("^" + escaped + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>Pattern-matching helper, surfaced for tests.</summary>
        internal static Regex WildcardToRegexForTest(string pattern) => WildcardToRegex(pattern);
    }
}
