namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Variable.Renamed"/> event. This class is thread-safe.
    /// </summary>
    public class VariableRenamedEventArgs : UndoableEventArgs
    {
    }
}
