using System.Collections.Concurrent;
using ZalveLix.Tasks.Builders;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Estimates the overall progress of a pipeline run from its steps. Each step is weighted by the
/// time a step of its kind took before (per task type, kept for the process's lifetime), or by a
/// default guess; within a running step the percentage creeps with the elapsed time but never
/// reaches the next step's start.
/// </summary>
internal sealed class InstallProgressModel
{
    private static readonly TimeSpan DefaultStepDuration = TimeSpan.FromSeconds(2);
    private static readonly ConcurrentDictionary<string, TimeSpan> History = new();

    private readonly string[] _stepKinds;
    private readonly double[] _estimates;

    private InstallProgressModel(string[] stepKinds)
    {
        _stepKinds = stepKinds;
        _estimates = stepKinds
            .Select(kind => (History.TryGetValue(kind, out var known) ? known : DefaultStepDuration).TotalMilliseconds)
            .ToArray();
    }

    /// <summary>A model for the pipeline's steps, or null when it has none.</summary>
    public static InstallProgressModel FromPipeline(SetupBuilder pipeline)
    {
        var tasks = pipeline?.Runner?.Tasks;
        if (tasks == null || tasks.Count == 0) return null;
        return new InstallProgressModel(tasks.Select(t => t.GetType().Name).ToArray());
    }

    /// <summary>Records how long a finished step took, for this and later estimates.</summary>
    public void NoteStepDuration(int step, TimeSpan duration)
    {
        if (step < 0 || step >= _stepKinds.Length) return;
        History[_stepKinds[step]] = duration;
        _estimates[step] = Math.Max(1, duration.TotalMilliseconds);
    }

    /// <summary>Percent 0..100 for the given running step and the time spent in it so far.</summary>
    public int PercentFor(int step, TimeSpan elapsedInStep)
    {
        if (step < 0) return 0;
        if (step >= _estimates.Length) return 100;
        double total = _estimates.Sum();
        double done = _estimates.Take(step).Sum();
        // A step that runs longer than estimated fills at most 90% of its share.
        done += Math.Min(elapsedInStep.TotalMilliseconds, _estimates[step] * 0.9);
        return (int)Math.Clamp(done * 100 / total, 0, 100);
    }
}
