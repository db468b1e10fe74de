namespace Obdenix.HUB.Setup.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Opens and closes inbound TCP ports in the Windows Firewall through netsh.
    /// </summary>
    public static class FirewallService
    {
        /// <summary>
        /// The single rule name shared by the installer, the uninstaller and the
        /// migration runner — derived from the component's display name, so each
        /// component only ever owns its own rule and an upgrade replaces it
        /// instead of stacking duplicates.
        /// </summary>
        public static string RuleName(string displayName, int port) => $"{displayName} (TCP {port})";

        /// <summary>Argument list for 'netsh advfirewall firewall delete rule ...'.</summary>
        internal static string BuildDeleteRuleArgs(string ruleName) =>
            $"advfirewall firewall delete rule name=\"{ruleName?.Replace("\"", string.Empty)}\"";

        /// <summary>Argument list for 'netsh advfirewall firewall add rule ...'.</summary>
        internal static string BuildAddRuleArgs(string ruleName, int port) =>
            $"advfirewall firewall add rule name=\"{ruleName?.Replace("\"", string.Empty)}\" dir=in action=allow protocol=TCP localport={port}";

        /// <summary>
        /// Idempotently allows inbound TCP traffic on <paramref name="port"/>:
        /// any existing rule with the same <paramref name="displayName"/> is
        /// removed first, then a single allow rule is added. A failing firewall
        /// step never throws — the install must not abort over it.
        /// </summary>
        public static async Task AllowInboundTcpAsync(string displayName, int port, CancellationToken cancellationToken = default)
        {
            // The rule name carries the port, so each distinct port gets its own rule and removing
            // one port's rule leaves the others in place.
            var ruleName = RuleName(displayName, port);
            try
            {
                // The delete runs first and its exit code is ignored: a missing rule is the normal
                // first-install case, and deleting before adding keeps a rerun from leaving two
                // identical rules.
                await ProcessRunner
                    .ExecuteAsync("netsh", BuildDeleteRuleArgs(ruleName), null, cancellationToken)
                    .ConfigureAwait(false);

                // Only the add step's exit code decides between the success and warning log; a
                // failed delete followed by a successful add still counts as opened.
                var result = await ProcessRunner
                    .ExecuteAsync("netsh", BuildAddRuleArgs(ruleName, port), null, cancellationToken)
                    .ConfigureAwait(false);

                if (result.ExitCode == 0)
                {
                    LogService.Log($"Opened Windows Firewall inbound TCP port {port} ('{ruleName}').");
                }
                else
                {
                    // netsh reports its failures on standard output, so that stream, not standard
                    // error, goes into the warning.
                    LogService.LogWarning($"Could not open firewall port {port} (netsh exit {result.ExitCode}): {result.StandardOutput?.Trim()}");
                }
            }
            catch (Exception ex)
            {
                // Tool missing, access denied, ... — ports must not abort the install.
                LogService.LogWarning($"Could not open firewall port {port} ('{ruleName}'): {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the given inbound firewall rule when it is there. Rule name is the
        /// <see cref="RuleName(string, int)"/> the rule was added under. Never throws:
        /// an already missing rule, a failing tool or a denied delete is logged, never
        /// raised. Returns whether a rule was actually removed.
        /// </summary>
        public static async Task<bool> RemoveRuleAsync(string ruleName, CancellationToken cancellationToken = default)
        {
            // A blank name would make netsh match no useful rule, so no process is started and
            // nothing counts as removed.
            if (string.IsNullOrWhiteSpace(ruleName))
                return false;

            try
            {
                var result = await ProcessRunner
                    .ExecuteAsync("netsh", BuildDeleteRuleArgs(ruleName), null, cancellationToken)
                    .ConfigureAwait(false);

                // Any non-zero exit is treated as "no such rule"; a denied delete also lands in
                // this branch and returns false.
                if (result.ExitCode == 0)
                {
                    LogService.Log($"Closed the Windows Firewall rule of a port this installation no longer uses: '{ruleName}'.");
                    return true;
                }

                // "No rules match the specified criteria." — nothing to close.
                LogService.Log($"No Windows Firewall rule named '{ruleName}' to close (netsh exit {result.ExitCode}).");
                return false;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not close firewall rule '{ruleName}': {ex.Message}");
                return false;
            }
        }
    }
}
