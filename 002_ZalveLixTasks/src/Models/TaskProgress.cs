namespace ZalveLix.Tasks.Models;

/// <summary>
/// Progress reported by a single task while it runs.
/// </summary>
public class TaskProgress
{
    public string? Message { get; set; }

    /// <summary>Percent of the task done, 0 to 100; null when the task does not measure it.</summary>
    public int? PercentComplete { get; set; }
}
