
/*
 * Defines a string-valued block with no inputs that yields the subject of a tapped appointment as
 * the Lua expression e.subject.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_appointment_tapped_event_subject")]
    [BlockDescription("Event parameters not added yet")]
    public class PBAppointmentTappedEventSubjectBlock : Block
    {
        public PBAppointmentTappedEventSubjectBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendDummyInput()
                .AppendField(Loc("PBAppointmentTappedEventSubjectBlock_Subject"));

            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, DataType.String);
            SetToolTip(Loc("PBAppointmentTappedEventSubjectBlock_SubjectToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Atomic order is used because the result is a single field access.
            return ("e.subject", Order.Atomic);
        }
    }
}
