namespace Obdenix.HUB.Data.Common.Models.InstructionModels;

/// <summary>
/// Operations that can be applied to a data list.
/// </summary>
public enum ObdenixHUBDataListInstructionType
{
    Append,
    Remove,
    Set,
    Clear,
    EXECUTESCRIPT,

    // The names the HUB's list code uses for the same four operations: a new row, a row removed
    // by its ID, a row (or cell) set by its ID, the list cleared.
    Insert = Append,
    Delete = Remove,
    DeleteLine = Remove,
    Update = Set,
    UpdateCell = Set,
    Truncate = Clear,
    ClearList = Clear
}
