/*
 * Defines an output block that reads one column of the currently loaded row, with the column
 * chosen from the names of the table grid's source list.
 */
using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_datarow_loaded_event_row_value")]
    [BlockDescription("Get the value of a selected column and the currently loaded row.", "None", "COLUMN:Enum",
        "<block type=\"pb_datarow_loaded_event_row_value\">" +
            "<field name=\"COLUMN\">IsChecked</field>" +
        "</block>")]
    public class PBDataRowLoadedEventRowValueBlock : Block
    {
        public PBDataRowLoadedEventRowValueBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // Column names are fetched only when the data context is an EditScriptDataUserControl
            // whose EventControl is a TableGridInfo; otherwise an empty name is used. Surrounding
            // braces are trimmed first, so {Orders} is looked up as Orders.
            string[] columnNames = DataHelper.GetListColumnNames(((Workspace.DataContext as EditScriptDataUserControl)
                    ?.EventControl is TableGridInfo tablegrid ? tablegrid.Source : string.Empty).Trim('{').Trim('}'));

            AppendDummyInput()
                .AppendField(Loc("PBDataRowLoadedEventRowValueBlock_GetValueOfColumn"))
                .AppendFieldDropdown(columnNames, "COLUMN");

            SetColour(Constants.BlocksHueGetList);
            SetInputsInline(false);
            SetOutput(true);
            SetToolTip(Loc("PBDataRowLoadedEventRowValueBlock_GetValueOfColumnTip"));
        }

        public override CodeInfo GenerateCode()
        {
            var column = (string)GetFieldValue("COLUMN");
            // The selected column name is inserted unescaped as a double-quoted Lua index, e.g.
            // e.datarow["IsChecked"].
            return ($"e.datarow[\"{column}\"]", Order.Atomic);
        }
    }
}
