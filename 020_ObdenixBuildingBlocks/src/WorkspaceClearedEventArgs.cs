namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Workspace.WorkspaceCleared"/> event. This class is thread-safe.
    /// </summary>
    public class WorkspaceClearedEventArgs : UndoableEventArgs
    {
    }
}
