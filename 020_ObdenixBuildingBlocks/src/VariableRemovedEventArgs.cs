namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Variable.Removed"/> event. This class is thread-safe.
    /// </summary>
    public class VariableRemovedEventArgs : UndoableEventArgs
    {
    }
}
