using Obdenix.HUB.Setup.Shared.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Tasks.Registry;
using ZalveLix.Tasks.Tasks.Services;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// The uninstall steps shared by the Hub and the API component of the manifest.
/// </summary>
internal static class ComponentTaskFactory
{
    /// <summary>
    /// Stops and removes the service, ends the named processes that still run from this install
    /// folder, removes the firewall rules the installation owns ('|' separated) and deletes its
    /// registry keys. Empty names add no step. The folder itself is left to the caller.
    /// </summary>
    public static List<ISetupTask> ServiceAppCleanup(
        string serviceName,
        IEnumerable<string> processNames,
        string installPath,
        string uninstallRegistryKey,
        string productRegistryKey,
        string firewallRuleNames)
    {
        var tasks = new List<ISetupTask>();
        if (!string.IsNullOrWhiteSpace(serviceName))
        {
            tasks.Add(new StopServiceTask(serviceName));
            tasks.Add(new RemoveServiceTask(serviceName));
        }

        foreach (var processName in processNames)
        {
            tasks.Add(new KillProcessUnderPathTask { ProcessName = processName, InstallPath = installPath });
        }

        tasks.Add(new RemoveFirewallRuleTask { RuleNames = firewallRuleNames ?? string.Empty });

        if (!string.IsNullOrWhiteSpace(uninstallRegistryKey)) tasks.Add(new DeleteRegistryKeyTask(uninstallRegistryKey));
        if (!string.IsNullOrWhiteSpace(productRegistryKey)) tasks.Add(new DeleteRegistryKeyTask(productRegistryKey));
        return tasks;
    }
}
