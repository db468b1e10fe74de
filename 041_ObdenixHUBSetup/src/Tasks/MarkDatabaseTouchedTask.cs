using System;
using System.Threading;
using System.Threading.Tasks;
using static Obdenix.HUB.Setup.App;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Records that the target database has been modified — so far or about to be.
/// </summary>
public class MarkDatabaseTouchedTask : ISetupTask
{
    public string Reason { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Logs only on the first mark, so repeated calls do not repeat the message; the flag
        // itself is set every time.
        if (!State.DatabaseTouched)
        {
            LogService.Log("The target database is being changed from here on (" + Reason + ").");
        }

        State.DatabaseTouched = true;

        return Task.CompletedTask;
    }
}
