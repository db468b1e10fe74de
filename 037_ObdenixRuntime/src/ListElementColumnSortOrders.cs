/*
 * Sets the sort order of a list column; Ascending is the default value 0.
 */
namespace Obdenix.Runtime
{
    public enum ListElementColumnSortOrders
    {
        Ascending,
        Descending,
    }
}
