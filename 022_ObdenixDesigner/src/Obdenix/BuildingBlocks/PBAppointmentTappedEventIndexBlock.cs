
/*
 * Defines a number-valued block with no inputs that yields the row index of a tapped appointment
 * as the Lua expression e.rowindex.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_appointment_tapped_event_index")]
    [BlockDescription("Event parameters not added yet")]
    public class PBAppointmentTappedEventIndexBlock : Block
    {
        public PBAppointmentTappedEventIndexBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendDummyInput()
                .AppendField(Loc("PBAppointmentTappedEventIndexBlock_RowIndex"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, DataType.Number);
            SetToolTip(Loc("PBAppointmentTappedEventIndexBlock_RowIndexToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Reported with atomic order because the expression is a single field access.
            return ("e.rowindex", Order.Atomic);
        }
    }
}
