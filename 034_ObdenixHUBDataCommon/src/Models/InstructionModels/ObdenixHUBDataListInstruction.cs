namespace Obdenix.HUB.Data.Common.Models.InstructionModels;

/// <summary>
/// One row change on a HUB data list; <see cref="ObdenixHUBDataInstruction{T}.Data"/> holds the row
/// as a column-to-value map and <see cref="LineNumber"/> the row's ID.
/// </summary>
public class ObdenixHUBDataListInstruction : ObdenixHUBDataInstruction<Dictionary<string, object>>
{
    public ObdenixHUBDataListInstruction(string dataSourceName) : base(dataSourceName)
    {
    }

    public ObdenixHUBDataListInstructionType OpCode { get; set; }

    public long LineNumber { get; set; }

    /// <summary>Set once the instruction has been applied to the list.</summary>
    public bool Processed { get; set; }

    /// <summary>
    /// Append takes no row ID; Remove and Clear take no data; Set takes both.
    /// </summary>
    public override void Validate()
    {
        base.Validate();
        switch (OpCode)
        {
            case ObdenixHUBDataListInstructionType.Set:
                return;
            case ObdenixHUBDataListInstructionType.Append:
                if (LineNumber != 0L)
                {
                    throw new InvalidOperationException("Invalid line number for append instruction.");
                }
                break;
            case ObdenixHUBDataListInstructionType.Remove:
            case ObdenixHUBDataListInstructionType.Clear:
                if (Data != null)
                {
                    throw new InvalidOperationException("A remove or clear instruction must not have data.");
                }
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(OpCode), "Unknown instruction type.");
        }
    }
}
