namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Variable.Created"/> event. This class is thread-safe.
    /// </summary>
    public class VariableCreatedEventArgs : UndoableEventArgs
    {
    }
}
