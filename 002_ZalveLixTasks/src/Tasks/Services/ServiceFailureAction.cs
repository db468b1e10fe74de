namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Action to take on service failure.
/// </summary>
public enum ServiceFailureAction
{
    /// <summary>
    /// No action.
    /// </summary>
    None = 0,

    /// <summary>
    /// Restart the service.
    /// </summary>
    Restart = 1,

    /// <summary>
    /// Reboot the computer.
    /// </summary>
    Reboot = 2,

    /// <summary>
    /// Run a command.
    /// </summary>
    RunCommand = 3,
}
