/*
 * Defines a string-valued block that formats the end time of a tapped appointment, taking the
 * pattern from the FORMAT input and a language code from the LANG dropdown.
 */
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_appointment_tapped_event_endtime")]
    [BlockDescription("Event parameters not added yet")]
    public class PBAppointmentTappedEventEndTimeBlock : Block
    {
        public PBAppointmentTappedEventEndTimeBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendValueInput("FORMAT").SetCheck(DataType.String)
                .AppendField(Loc("PBAppointmentTappedEventEndTimeBlock_EndTime")).AppendField(Loc("_General_WithFormat"))
                .AppendFieldDropdown(new OptionList() { { "EN", "EN" }, { "DE", "DE" }, { "FR", "FR" }, { "ES", "ES" } }, "LANG");

            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, DataType.String);
            SetToolTip(Loc("PBAppointmentTappedEventEndTimeBlock_EndTimeToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Without a connected FORMAT block, the quoted default pattern is passed to
            // date.formatdatetime.
            string format = Lua.ValueToCode(this, "FORMAT", Order.None) ?? "'MM/dd/yyyy HH:mm:ss'";

            string language = (string)GetFieldValue("LANG");
            // EN leaves out the language argument, while any other code is passed quoted, e.g. DE
            // gives date.formatdatetime(e.endtime, fmt, 'DE').
            if (language == "EN")
            {
                return ($"date.formatdatetime(e.endtime, {format})", Order.Atomic);
            }
            else
            {
                return ($"date.formatdatetime(e.endtime, {format}, '{language}')", Order.Atomic);
            }
        }
    }
}
