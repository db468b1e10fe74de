namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The member the HUB's list repository sets on each instruction it has applied, and the
    /// list service reads to announce only those (022's file holds the rest of the class).
    /// </summary>
    public partial class ObdenixHUBDataListInstruction
    {
        public bool Processed { get; set; }
    }
}
