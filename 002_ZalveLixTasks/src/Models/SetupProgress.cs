namespace ZalveLix.Tasks.Models;

/// <summary>
/// Progress of a whole setup run, reported by <see cref="Services.SetupTaskRunner"/>.
/// </summary>
public class SetupProgress
{
    /// <summary>The last message of the running task.</summary>
    public string? TaskMessage { get; set; }

    /// <summary>The file the running task works on, when it names one.</summary>
    public string? CurrentFile { get; set; }

    /// <summary>Set on the report sent when a task failed.</summary>
    public bool IsFailed { get; set; }

    /// <summary>Set on the report sent after the last task finished.</summary>
    public bool IsComplete { get; set; }

    /// <summary>The error of the failed task, on a failed report.</summary>
    public Exception? Error { get; set; }

    public int CurrentTaskIndex { get; set; }

    public int TotalTasks { get; set; }

    /// <summary>Percent of all tasks done, 0 to 100.</summary>
    public double OverallPercentComplete { get; set; }
}
