using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Reads the firewall rule name recorded by a previous install's uninstall manifest, so an
/// upgrade can carry the name forward instead of minting a new one.
/// </summary>
public static class PreviousManifestFirewallRules
{
    /// <summary>
    /// Without a legacy id only the current ComponentID is searched.
    /// </summary>
    public static string For(string manifestPath, string componentId, bool logCarryForward = true)
        => For(manifestPath, componentId, legacyComponentId: null, logCarryForward);

    /// <summary>
    /// Variant that falls back to a legacy ComponentID when no entry matches the
    /// current <paramref name="componentId"/>.
    /// </summary>
    public static string For(string manifestPath, string componentId, string? legacyComponentId, bool logCarryForward = true)
    {
        // The current id wins; the legacy id is only tried when it yields no name.
        var name = ForSingle(manifestPath, componentId, logCarryForward);
        // An empty result with no legacy id is returned as is, so callers always get a string,
        // never null.
        if (!string.IsNullOrEmpty(name) || string.IsNullOrEmpty(legacyComponentId)) return name;
        return ForSingle(manifestPath, legacyComponentId, logCarryForward);
    }

    private static string ForSingle(string manifestPath, string componentId, bool logCarryForward)
    {
        // A missing or unnamed manifest means a fresh install: no name to carry forward.
        if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath)) return string.Empty;

        UninstallManifest? manifest;
        try
        {
            manifest = TaskSerializer.LoadFromFile(manifestPath);
        }
        catch (Exception ex)
        {
            // Best effort: a missed carry-forward only leaves the old rule behind on
            // uninstall, so it is not allowed to break the installation.
            LogService.LogWarning($"Could not read the existing uninstall manifest to carry the firewall rule name forward; an already-opened rule may be left behind on uninstall: {ex.Message}");
            return string.Empty;
        }

        // A null id reads the manifest's top-level tasks instead of a component's; matching ids
        // ignores case, and the first matching component wins.
        var entry = componentId != null
            ? manifest?.Components?.FirstOrDefault(c => string.Equals(c?.Id, componentId, StringComparison.OrdinalIgnoreCase))?.Tasks
            : manifest?.Tasks;
        // Only the first rule task with a non-blank name counts; later ones are ignored.
        var name = entry?.OfType<RemoveFirewallRuleTask>()
            .Select(t => t.RuleNames)
            .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));

        if (!string.IsNullOrEmpty(name) && logCarryForward)
        {
            LogService.Log($"Carried the firewall rule name(s) of the previous install forward: {name}");
        }

        // Never null, so callers can test with IsNullOrEmpty alone.
        return name ?? string.Empty;
    }
}
