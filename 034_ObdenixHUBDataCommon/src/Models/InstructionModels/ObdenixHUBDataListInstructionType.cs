namespace Obdenix.HUB.Data.Common.Models.InstructionModels;

/// <summary>
/// Operations that can be applied to a data list.
/// </summary>
public enum ObdenixHUBDataListInstructionType
{
    Append,
    Remove,
    Set,
    Clear
}
