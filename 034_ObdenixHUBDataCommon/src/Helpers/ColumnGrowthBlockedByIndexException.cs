namespace Obdenix.HUB.Data.Common.Helpers;

/// <summary>
/// A list column could not be given the length a write or a save asked for, because an index (or,
/// with <see cref="Ceiling"/> -1 and no <see cref="IndexNames"/>, another database object) on it
/// forbids the change. The message is meant for the user.
/// </summary>
public class ColumnGrowthBlockedByIndexException : Exception
{
    public ColumnGrowthBlockedByIndexException(string message, string physicalTable, string column, int requestedLength, int ceiling, string indexNames)
        : base(message)
    {
        PhysicalTable = physicalTable;
        Column = column;
        RequestedLength = requestedLength;
        Ceiling = ceiling;
        IndexNames = indexNames;
    }

    public string PhysicalTable { get; }

    public string Column { get; }

    /// <summary>The length in characters that was needed or asked for; -1 is NVARCHAR(MAX).</summary>
    public int RequestedLength { get; }

    /// <summary>The largest (or, for a shrink, the current) length the column may have; -1 is NVARCHAR(MAX).</summary>
    public int Ceiling { get; }

    public string IndexNames { get; }
}
