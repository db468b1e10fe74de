namespace ZalveLix.Tasks.Interfaces;

/// <summary>
/// A task that can produce its own uninstall counterpart.
/// </summary>
public interface IReversibleTask : ISetupTask
{
    /// <summary>
    /// Derives the uninstall-phase task for this forward task, resolved against the given context.
    /// </summary>
    ISetupTask? CreateReverseTask(ITaskContext context);
}
