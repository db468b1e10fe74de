namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Block.Added"/> event. This class is thread-safe.
    /// </summary>
    public class BlockAddedEventArgs : UndoableEventArgs
    {
    }
}
