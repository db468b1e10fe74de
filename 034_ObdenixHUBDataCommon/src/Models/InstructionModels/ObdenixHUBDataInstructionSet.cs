namespace Obdenix.HUB.Data.Common.Models.InstructionModels;

/// <summary>
/// Row changes for HUB data lists, applied together. Valid when it holds at least one instruction
/// and each instruction is valid.
/// </summary>
public class ObdenixHUBDataInstructionSet
{
    public List<ObdenixHUBDataListInstruction> ListInstructions { get; } = new List<ObdenixHUBDataListInstruction>();

    public void Validate()
    {
        ListInstructions.ForEach(instruction => instruction.Validate());
        if (ListInstructions.Count == 0)
        {
            throw new InvalidOperationException("An instruction set needs at least one instruction.");
        }
    }
}
