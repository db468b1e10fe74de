/*
 * Defines a string-valued block that formats the start time of a tapped appointment, using a
 * pattern from the FORMAT input and a language code from the LANG dropdown.
 */
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_appointment_tapped_event_starttime")]
    [BlockDescription("Event parameters not added yet")]
    public class PBAppointmentTappedEventStartTimeBlock : Block
    {
        public PBAppointmentTappedEventStartTimeBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendValueInput("FORMAT").SetCheck(DataType.String)
                .AppendField(Loc("PBAppointmentTappedEventStartTimeBlock_StartTime")).AppendField(Loc("_General_WithFormat"))
                .AppendFieldDropdown(new OptionList() { { "EN", "EN" }, { "DE", "DE" }, { "FR", "FR" }, { "ES", "ES" } }, "LANG");

            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, DataType.String);
            SetToolTip(Loc("PBAppointmentTappedEventStartTimeBlock_StartTimeToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // If no block is connected to FORMAT, the quoted default date-time pattern is used
            // instead.
            string format = Lua.ValueToCode(this, "FORMAT", Order.None) ?? "'MM/dd/yyyy HH:mm:ss'";

            string language = (string)GetFieldValue("LANG");
            // EN omits the language argument, while other codes are appended quoted, e.g. FR gives
            // date.formatdatetime(e.starttime, fmt, 'FR').
            if (language == "EN")
            {
                return ($"date.formatdatetime(e.starttime, {format})", Order.Atomic);
            }
            else
            {
                return ($"date.formatdatetime(e.starttime, {format}, '{language}')", Order.Atomic);
            }
        }
    }
}
