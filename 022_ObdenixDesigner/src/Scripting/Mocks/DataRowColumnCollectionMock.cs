using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Fixed-size column set for a loaded row; every index yields a fresh empty column.
/// </summary>
internal class DataRowColumnCollectionMock
{
    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public DataRowColumnMock this[int index] => new();

    /// <summary>
    /// Fixed at 100 so loops over columns in scripts have a count to check against.
    /// </summary>
    [MockDisplay("Loc _General_Count")]
    public int Count { get; } = 100;
}
