using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Opens the Hub's inbound listen ports in the Windows Firewall — one
/// port-scoped rule per entry of the variable <c>Ports</c>
/// (<c>“|”</c>-separated ports).
///
/// Publishes the opened rule names (<c>|</c>-separated) to
/// <see cref="TargetVariable"/> only after every rule was opened.
/// </summary>
public class OpenFirewallPortsTask : ISetupTask
{
    /// <summary>Separator for the port entries and the published rule names.</summary>
    public const string Separator = "|";

    /// <summary>Rule display name prefix.</summary>
    public string RuleName { get; set; } = "Obdenix Hub";

    /// <summary>The variable holding the port entries (e.g. <c>80|443</c>).</summary>
    public string Ports { get; set; } = string.Empty;

    /// <summary>Variable that receives the opened rule names.</summary>
    public string TargetVariable { get; set; } = string.Empty;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var ruleName = context.Resolve(RuleName);
        var ports = context.Resolve(Ports);

        var parsed = new List<int>();
        // A null variable becomes an empty string, which parses to no ports and ends in the skip
        // branch below.
        foreach (var raw in (ports ?? string.Empty).Split(Separator))
        {
            // Out-of-range, non-numeric and repeated entries are dropped silently;
            // "80|abc|80|70000" yields only 80.
            if (int.TryParse(raw.Trim(), out var port) && port is >= 1 and <= 65535 && !parsed.Contains(port))
            {
                parsed.Add(port);
            }
        }

        if (parsed.Count == 0)
        {
            LogService.LogWarning("Skipping firewall configuration: no listen port was configured.");
            return;
        }

        progress?.Report(new TaskProgress { Message = "Opening the required ports in Windows Firewall..." });

        var opened = new List<string>();
        foreach (var port in parsed)
        {
            // A failure here throws before publishing, so the target variable never lists a
            // partial set of rules.
            await FirewallService.AllowInboundTcpAsync(ruleName, port, cancellationToken).ConfigureAwait(false);
            opened.Add(FirewallService.RuleName(ruleName, port));
        }

        var target = context.Resolve(TargetVariable);
        // A blank target name means the caller does not want the rule names published.
        if (!string.IsNullOrWhiteSpace(target) && opened.Count > 0)
        {
            var value = string.Join(Separator, opened);
            context[target] = value;
            LogService.Log($"Firewall rules opened by this installation: {value}");
        }
    }
}
