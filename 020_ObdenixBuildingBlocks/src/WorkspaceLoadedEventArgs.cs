namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Workspace.WorkspaceLoaded"/> event. This class is thread-safe.
    /// </summary>
    public class WorkspaceLoadedEventArgs : UndoableEventArgs
    {
    }
}
