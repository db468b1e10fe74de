namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Workspace.MultipleBlocksRemoved"/> event. This class is thread-safe.
    /// </summary>
    public class MultipleBlocksRemovedEventArgs : UndoableEventArgs
    {
    }
}
