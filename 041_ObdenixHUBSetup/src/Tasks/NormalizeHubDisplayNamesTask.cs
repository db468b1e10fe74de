using System;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Normalizes Hub ARP display names that leaked the illegal <c>&lt;Version&gt;</c>
/// placeholder — see <see cref="HubArpDisplayNames"/> for the background.
/// </summary>
public class NormalizeHubDisplayNamesTask : ISetupTask
{
    /// <summary>The product's display name (raw <c>productName</c> variable).</summary>
    public string ProductName { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The raw productName is resolved first so the placeholder search works on the final
        // display name.
        HubArpDisplayNames.Normalize(context.Resolve(ProductName), LogService.Log);
        return Task.CompletedTask;
    }
}
