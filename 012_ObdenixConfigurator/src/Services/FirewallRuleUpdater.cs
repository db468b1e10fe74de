using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using Obdenix.HUB.Setup.Shared.Tasks;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Keeps inbound firewall rules in step with endpoint port changes.
/// Each update adds rules for the new ports, removes the rules of stale ports and records the new
/// rule names in the uninstall manifest.
/// </summary>
public static class FirewallRuleUpdater
{
    private const string HubRuleBase = "Obdenix Hub";
    private const string ApiRuleBase = "Obdenix Hub API";

    /// <summary>
    /// Applies pending endpoint changes per side: only a side whose endpoints are dirty and that
    /// exists in both the snapshot and the installation is touched. Failures become warnings, never
    /// exceptions.
    /// </summary>
    public static async Task ReconcileAsync(
        InstallationVm installation,
        ConfigSnapshot snapshot,
        PendingChanges pending,
        List<string> warnings)
    {
        if (pending.HubEndpointsDirty && snapshot.Hub != null && installation.Hub != null)
        {
            // Firewall rules are changed before the manifest, so the manifest records the names of
            // rules that exist by then.
            await ReconcileSideAsync(HubRuleBase,
                oldPorts: ManagedPorts(snapshot.Hub),
                newPorts: ManagedPorts(snapshot.Hub, pending.HubHttpPort, pending.HubHttpsEnabled, pending.HubHttpsPort),
                warnings);
            // Rules created AFTER install are missing from the uninstall manifest unless it is patched.
            PatchManifests(installation, isHub: true,
                ManagedPorts(snapshot.Hub),
                ManagedPorts(snapshot.Hub, pending.HubHttpPort, pending.HubHttpsEnabled, pending.HubHttpsPort),
                warnings);
        }
        if (pending.ApiEndpointsDirty && snapshot.Api != null && installation.Api != null)
        {
            await ReconcileSideAsync(ApiRuleBase,
                oldPorts: ManagedPorts(snapshot.Api),
                newPorts: ManagedPorts(snapshot.Api, pending.ApiHttpPort, pending.ApiHttpsEnabled, pending.ApiHttpsPort),
                warnings);
            PatchManifests(installation, isHub: false,
                ManagedPorts(snapshot.Api),
                ManagedPorts(snapshot.Api, pending.ApiHttpPort, pending.ApiHttpsEnabled, pending.ApiHttpsPort),
                warnings);
        }
    }

    /// <summary>Returns the port set for a side with optional pending overrides applied.</summary>
    private static HashSet<int> ManagedPorts(
        SideSnapshot side,
        int? pendingHttp = null,
        bool? pendingHttpsEnabled = null,
        int? pendingHttpsPort = null)
    {
        // The pending HTTP port overrides the effective one; with no overrides this yields the
        // ports in force at snapshot time.
        HashSet<int> set = [pendingHttp ?? side.EffectiveHttpPort];
        bool httpsEnabled = pendingHttpsEnabled ?? (side.HttpsEndpoint != null);
        if (httpsEnabled)
        {
            // The fallback HTTPS port depends on the side's default HTTP port: 20588 gives 20589,
            // any other default gives 20689.
            int defaultHttpsPort = side.DefaultHttpPort == 20588 ? 20589 : 20689;
            // Precedence: pending HTTPS port, then the recorded HTTPS endpoint's port, then the
            // default. If HTTPS reuses the HTTP port, the set holds one entry.
            set.Add(pendingHttpsPort ?? side.HttpsEndpoint?.Port ?? defaultHttpsPort);
        }
        return set;
    }

    private static async Task ReconcileSideAsync(
        string ruleBase,
        HashSet<int> oldPorts,
        HashSet<int> newPorts,
        List<string> warnings)
    {
        try
        {
            // Only ports new to the set get rules; a port kept across the change is left alone.
            foreach (int port in newPorts.Except(oldPorts))
            {
                await FirewallService.AllowInboundTcpAsync(ruleBase, port);
            }
            // Remove only the stale NAMES. A port can appear in both sets (HTTP swapped with HTTPS);
            // Except keeps a shared port's rule so it is never removed immediately after being created.
            foreach (int port in oldPorts.Except(newPorts))
            {
                // An exception stops the remaining adds or removes for this side; what already ran
                // stays applied.
                await FirewallService.RemoveRuleAsync(FirewallService.RuleName(ruleBase, port));
            }
        }
        catch (Exception error)
        {
            warnings.Add($"Firewall rules for '{ruleBase}' could not be fully updated: {error.Message}");
        }
    }

    /// <summary>Patches the uninstall manifest's RemoveFirewallRuleTask with rule names created after install.</summary>
    private static void PatchManifests(InstallationVm installation, bool isHub, HashSet<int> oldPorts, HashSet<int> newPorts, List<string> warnings)
    {
        string ruleBase = isHub ? HubRuleBase : ApiRuleBase;
        // Names are sorted by port so the same set always gives the same string, e.g. ports {443,
        // 80} give "<80 name>|<443 name>".
        string newNames = string.Join("|", newPorts.OrderBy(p => p).Select(p => FirewallService.RuleName(ruleBase, p)));
        try
        {
            if (isHub)
            {
                string? manifest = ManifestPathOf(installation.Hub?.InstallPath);
                if (manifest is not null)
                {
                    // The HUB's own rules may sit in either the "hub" or the "hubiis" component;
                    // the first one holding a remove task is patched.
                    PatchOne(manifest, ["hub", "hubiis"], newNames, oldPorts, ruleBase, warnings);
                }
            }
            else
            {
                // An API side's firewall rules are recorded in the root task list of the API's own manifest.
                // The HUB's manifest carries the API's rule names in its "api" component, so those are
                // patched too. Each manifest patches independently.
                bool patched = false;
                string? apiManifest = ManifestPathOf(installation.Api?.InstallPath);
                if (apiManifest is not null)
                {
                    patched |= PatchOne(apiManifest, [null], newNames, oldPorts, ruleBase, warnings);
                }
                string? hubManifest = ManifestPathOf(installation.Hub?.InstallPath);
                if (hubManifest is not null)
                {
                    patched |= PatchOne(hubManifest, ["api"], newNames, oldPorts, ruleBase, warnings);
                }
                // The log line is written only when neither manifest file exists; a manifest that
                // exists but fails to patch has already added its own warning.
                if (!patched && apiManifest is null && hubManifest is null)
                {
                    LogService.Log("No uninstall manifest found to update with the API's firewall rules.");
                }
            }
        }
        catch (Exception error)
        {
            // Firewall rules still got added/removed — only the manifest bookkeeping failed (non-fatal).
            warnings.Add($"The uninstall manifest could not be updated with the new firewall rule names: {error.Message}");
        }
    }

    /// <summary>The uninstall manifest for an install path, or null when it has none.</summary>
    private static string? ManifestPathOf(string? installPath)
    {
        if (installPath is null)
        {
            return null;
        }
        string candidate = Path.Combine(installPath, "Uninstall", "uninstall.json");
        // A missing file is treated like no manifest, not as an error.
        return File.Exists(candidate) ? candidate : null;
    }

    /// <summary>
    /// Recorded names aimed at an old port are replaced — keyed by PORT, not by prefix, so HTTP/HTTPS
    /// swaps (port A→HTTPS, port B→HTTP) cannot leave a stale name whose port matches config. Names aimed
    /// at unrelated ports survive. Pure; exposed for verification.
    /// </summary>
    internal static string MergeRuleNames(string recorded, string newNames, HashSet<int> oldPorts, string ruleBase)
    {
        // Example: recorded "Obdenix Hub (TCP 80)|Other (TCP 80)", old {80}, new "Obdenix Hub
        // (TCP 8080)" gives "Other (TCP 80)|Obdenix Hub (TCP 8080)".
        List<string> list = [];
        foreach (string existing in (recorded ?? "").Split('|'))
        {
            if (string.IsNullOrWhiteSpace(existing))
            {
                continue;
            }
            int? existingPort = PortOf(existing);
            // A name counts as stale only when both its port is an old port and it starts with
            // this side's rule base (case-insensitive). Because "Obdenix Hub API" also starts
            // with "Obdenix Hub", HUB merges match API names on old HUB ports too.
            bool staleManaged = existingPort.HasValue && oldPorts.Contains(existingPort.Value)
                && existing.StartsWith(ruleBase, StringComparison.OrdinalIgnoreCase);
            if (!staleManaged)
            {
                // Blank entries are dropped and survivors are trimmed, so "a||b " becomes "a|b".
                list.Add(existing.Trim());
            }
        }
        foreach (string add in (newNames ?? "").Split('|'))
        {
            // Duplicates are compared case-insensitively against the kept list, so the same name
            // is never recorded twice.
            if (!string.IsNullOrWhiteSpace(add) && !list.Contains(add, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(add.Trim());
            }
        }
        return string.Join("|", list);
    }

    /// <summary>The trailing " (TCP N)" port of a rule name, or null. Pure; exposed for verification.</summary>
    internal static int? PortOf(string? ruleName)
    {
        if (string.IsNullOrEmpty(ruleName))
        {
            return null;
        }
        // The last "(TCP " is used, so the port is taken from the rightmost group when a name
        // holds several.
        int open = ruleName.LastIndexOf("(TCP ", StringComparison.OrdinalIgnoreCase);
        if (open < 0)
        {
            return null;
        }
        int close = ruleName.IndexOf(')', open);
        if (close < 0)
        {
            return null;
        }
        // Text between "(TCP " and ")" is trimmed and parsed; "x (TCP 8080)" gives 8080, and "(TCP
        // abc)" gives null.
        return int.TryParse(ruleName[(open + 5)..close].Trim(), out int port) ? port : null;
    }

    /// <summary>
    /// Returns whether the manifest records the rules (patched now or already recorded). The "no
    /// RemoveFirewallRuleTask recorded" path is non-fatal, so it reports false (warns instead) — "no
    /// firewall" must never be silent.
    /// </summary>
    private static bool PatchOne(string manifestPath, string?[] componentIds, string newNames, HashSet<int> oldPorts, string ruleBase, List<string> warnings)
    {
        UninstallManifest manifest;
        try
        {
            manifest = TaskSerializer.LoadFromFile(manifestPath);
        }
        catch (Exception error)
        {
            warnings.Add($"Could not read '{manifestPath}' to update the recorded firewall rules: {error.Message}");
            return false;
        }

        // A manifest with a newer schema is never rewritten, so fields this build does not know
        // cannot be lost.
        if (UninstallManifestSchema.IsNewerThanThisBuild(manifest.Version))
        {
            warnings.Add($"'{manifestPath}' was written by a newer setup (schema {manifest.Version}). " +
                "Its recorded firewall rules were left untouched.");
            return false;
        }

        // A null id selects a legacy root list; otherwise the named stanza's block.
        foreach (string? componentId in componentIds)
        {
            List<ISetupTask>? tasks = componentId is null
                ? manifest.Tasks
                : manifest.Components?.FirstOrDefault(c => string.Equals(c?.Id, componentId, StringComparison.OrdinalIgnoreCase))?.Tasks;
            // Only the first RemoveFirewallRuleTask in the block is patched; a component without
            // one falls through to the next id.
            RemoveFirewallRuleTask? remove = tasks?.OfType<RemoveFirewallRuleTask>().FirstOrDefault();
            if (remove is null)
            {
                continue;
            }
            string merged = MergeRuleNames(remove.RuleNames, newNames, oldPorts, ruleBase);
            // Ordinal comparison: a merge that only trims or drops blanks still counts as a change
            // and is saved.
            if (remove.RuleNames == merged)
            {
                return true; // already recorded — nothing to patch, nothing to announce
            }
            string previous = remove.RuleNames;
            remove.RuleNames = merged;
            // The whole manifest is rewritten, and the method returns after the first component it
            // patches.
            TaskSerializer.SaveToFile(manifest, manifestPath);
            LogService.Log($"Uninstall manifest '{manifestPath}' firewall rules updated: '{previous}' → '{merged}'.");
            return true;
        }
        // A manifest with NO RemoveFirewallRuleTask leaves new rules un-revert-able — say so.
        warnings.Add($"'{manifestPath}' records no firewall rules to update. A later uninstall may leave the new rule open.");
        return false;
    }
}
