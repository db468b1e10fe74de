namespace Obdenix.HUB.BLL.BackgroundOperations;

/// <summary>
/// The lifecycle of a background operation.
/// </summary>
public enum OperationStatus
{
    /// <summary>
    /// Succeeded and Failed are final; only they are sent by the completion notification.
    /// </summary>
    Queued,

    Running,

    Succeeded,

    Failed,
}
