namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A block that updates itself when the list picked in a list block changes.
    /// </summary>
    public interface IListChangedListener
    {
        void UpdateAfterListChanged();
    }

    /// <summary>
    /// Marks a block that names a list.
    /// </summary>
    public interface ISupportsListName
    {
        string GetSelectedListName();
    }
}
