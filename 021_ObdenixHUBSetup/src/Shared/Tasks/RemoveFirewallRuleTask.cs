using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

// Uninstall counterpart of FirewallRuleTask: removes the firewall rules recorded
// as owned by this installation. Best-effort: every failure is reported and the
// uninstall goes on.
namespace Obdenix.HUB.Setup.Shared.Tasks;

public class RemoveFirewallRuleTask : ISetupTask
{
    /// <summary>'|'-separated rule names.</summary>
    public string RuleNames { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Blank and padded entries are dropped, e.g. " A | |B" becomes ["A", "B"].
        var names = (context.Resolve(RuleNames) ?? string.Empty)
            .Split('|')
            .Select(n => n.Trim())
            .Where(n => n.Length > 0)
            .ToList();

        // Nothing recorded: never fall back to a hardcoded name here, that would
        // delete a rule another installation or an admin may still be using.
        if (names.Count == 0)
        {
            progress?.Report(new TaskProgress { Message = "No firewall rule is recorded as owned by this installation — leaving the firewall untouched." });
            return Task.CompletedTask;
        }

        try
        {
            var policyType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            // Without the firewall COM class there is nothing to clean, so it returns silently.
            if (policyType is null) return Task.CompletedTask;

            dynamic policy = Activator.CreateInstance(policyType)!;
            dynamic rules = policy.Rules;

            // Snapshot matching names first (never remove while enumerating).
            var foundNames = new List<string>();
            // Matching is case-insensitive, and the actual rule name is kept so Remove gets the
            // stored spelling.
            foreach (dynamic rule in (System.Collections.IEnumerable)rules)
            {
                string? name = null;
                try { name = (string)rule.Name; } catch { /* unreadable entry */ }
                if (name is not null && names.Any(w => string.Equals(w, name, StringComparison.OrdinalIgnoreCase)))
                {
                    foundNames.Add(name);
                }
            }

            var removed = 0;
            foreach (var name in foundNames)
            {
                try
                {
                    // Several rules can share a name; each listed name is removed, so duplicates
                    // in foundNames cover each copy.
                    rules.Remove(name);
                    removed++;
                }
                catch { /* rule vanished meanwhile */ }
            }

            progress?.Report(new TaskProgress
            {
                Message = removed > 0
                    ? $"Removed {removed} firewall rule(s): {string.Join(", ", foundNames)}."
                    : $"No firewall rule found for: {string.Join(", ", names)}.",
            });
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"Firewall rule cleanup skipped: {ex.Message}" });
        }

        return Task.CompletedTask;
    }
}
