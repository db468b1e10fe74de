namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Block.Moved"/> event. This class is thread-safe.
    /// </summary>
    public class BlockMovedEventArgs : UndoableEventArgs
    {
    }
}
