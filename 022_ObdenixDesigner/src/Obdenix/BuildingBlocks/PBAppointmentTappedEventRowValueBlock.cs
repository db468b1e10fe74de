/*
 * Defines an output block that reads one column from the tapped appointment's data row, with the
 * column chosen from the names of the scheduler's source list.
 */
using System.Linq;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_appointment_tapped_event_row_value")]
    [BlockDescription("Get the value of a selected column from the tapped appointment.", "None", "COLUMN:Enum",
        "<block type=\"pb_appointment_tapped_event_row_value\">" +
            "<field name=\"COLUMN\">Subject</field>" +
        "</block>")]
    public class PBAppointmentTappedEventRowValueBlock : Block
    {
        public PBAppointmentTappedEventRowValueBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // Columns are found only when the workspace's data context is an
            // EditScriptDataUserControl whose EventControl is a SchedulerInfo; otherwise an empty
            // source name is passed. Braces are trimmed, so a source of {Tasks} is looked up as
            // Tasks.
            string[] columnNames = DataHelper.GetListColumnNames(((Workspace.DataContext as EditScriptDataUserControl)
                    ?.EventControl is SchedulerInfo scheduler ? scheduler.Source : string.Empty).Trim('{').Trim('}'));

            AppendDummyInput()
                .AppendField(Loc("PBAppointmentTappedEventRowValueBlock_GetValueOfColumn"))
                .AppendFieldDropdown(columnNames, "COLUMN");

            SetColour(Constants.BlocksHueGetList);
            SetInputsInline(false);
            SetOutput(true);
            SetToolTip(Loc("PBAppointmentTappedEventRowValueBlock_GetValueOfColumnTip"));
        }

        public override CodeInfo GenerateCode()
        {
            string column = (string)GetFieldValue("COLUMN");
            // The column name is placed verbatim inside double quotes as a Lua table index, e.g.
            // e.datarow["Subject"].
            return ($"e.datarow[\"{column}\"]", Order.Atomic);
        }
    }
}
