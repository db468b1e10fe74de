namespace Obdenix.HUB.Data.Common.Helpers;

/// <summary>
/// A change of a list's structure (such as a new column order) was refused because database indexes
/// reference columns it would rebuild. The message is meant for the user; nothing was changed.
/// </summary>
public class ListStructureBlockedByIndexException : Exception
{
    public ListStructureBlockedByIndexException(string message, string physicalTable, string columns, string indexNames)
        : base(message)
    {
        PhysicalTable = physicalTable;
        Columns = columns;
        IndexNames = indexNames;
    }

    public string PhysicalTable { get; }

    /// <summary>The referenced columns, comma separated.</summary>
    public string Columns { get; }

    public string IndexNames { get; }
}
