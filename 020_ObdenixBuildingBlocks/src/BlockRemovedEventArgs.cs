namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Block.Removed"/> event. This class is thread-safe.
    /// </summary>
    public class BlockRemovedEventArgs : UndoableEventArgs
    {
    }
}
