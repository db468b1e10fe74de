/*
 * Defines a statement block that generates one Lua call creating a task on a Microsoft To Do list
 * data source. The constructor fills a dropdown with the names of all MicrosoftToDoListElementInfo
 * data elements, marks the block invalid when there are none, and then lays out the title,
 * content, importance and due-date inputs. GenerateCode reads both dropdowns and the three value
 * inputs and joins them into data.<source>.createtask(...). If no data source is selected, it
 * returns a Lua comment line instead.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_microsoft_todo_create_task_con")]
    [BlockDescription(
        "Create a Microsoft To Do task.",
        "Statement",
        "TITLE:String; CONTENT:String; IMPORTANCE:ENUM(low|normal|high) (optional) DUE_DATE:Number (optional)",
        "Only available for MicrosoftToDoListElementInfo",
        "<block type=\"pb_microsoft_todo_create_task_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"TITLE\"> <block type=\"text_2\"> <field name=\"TEXT\">title</field> </block> </value> <value name=\"CONTENT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is some content</field> </block> </value> <field name=\"IMPORTANCE\">normal</field> <value name=\"DUE_DATE\"> <block type=\"pb_time_get_lua_date\"> <field name=\"TIME\">DateTime</field> </block> </value></block>"
    )]
    /// <summary>
    /// Block for generating Microsoft To Do values as Lua code.
    /// </summary>
    public class PBMicrosoftToDoCreateTaskWithConnectionBlock : Block
    {
        /// <summary>
        /// Kept as a field so this one instance is appended under the IMPORTANCE name; its default
        /// "normal" is what GenerateCode emits when the user never changes it.
        /// </summary>
        private readonly FieldDropdown importanceField = new FieldDropdown(new string[]
        {
            "low",
            "normal",
            "high"
        }, "normal");

        public PBMicrosoftToDoCreateTaskWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            string[] allMicrosoftToDoListDataSourceNames = DataHelper.GetDataElementNamesOfType<MicrosoftToDoListElementInfo>();
            // A null or empty name list only flags the block invalid; construction still continues
            // and builds the dropdown from that same array.
            if (allMicrosoftToDoListDataSourceNames == null || allMicrosoftToDoListDataSourceNames.Length == 0)
                SetIsValid(false);

            // The selected entry becomes the DATASOURCE field value that GenerateCode uses as the
            // table name after data.
            FieldDropdown dropdown = new FieldDropdown(allMicrosoftToDoListDataSourceNames);

            AppendDummyInput()
                .AppendField(Loc("_General_InToDoList"))
                .AppendField(dropdown, "DATASOURCE");

            AppendValueInput("TITLE")
                .SetCheck("String")
                .AppendField(Loc("SnippetsCollection_Create_Task_With_Title").ToLower());

            AppendValueInput("CONTENT")
                .SetCheck("String")
                .AppendField(Loc("SnippetsCollection_And_Content").ToLower());

            AppendDummyInput("IMPORTANCE")
                .AppendField(Loc("SnippetsCollection_And_Importance").ToLower())
                .AppendField(importanceField, "IMPORTANCE");

            AppendValueInput("DUE_DATE")
                .SetCheck("Number")
                .AppendField(Loc("SnippetsCollection_And_Due_Date").ToLower());

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_Create_A_Microsoft_To_Do_Task"));
        }

        public override CodeInfo GenerateCode()
        {
            // selected data source name
            string selectedDataSource = (string)GetFieldValue("DATASOURCE");
            // selected importance
            string selectedImportance = (string)GetFieldValue("IMPORTANCE");

            // get data of input
            string valueTitle = Blockx.Lua.ValueToCode(this, "TITLE", Order.Atomic);
            // Title and content are used exactly as returned, with no fallback value, unlike the
            // due date.
            string valueContent = Blockx.Lua.ValueToCode(this, "CONTENT", Order.Atomic);
            string valueDueDate = Blockx.Lua.ValueToCode(this, "DUE_DATE", Order.Atomic);
            // A missing or empty due-date expression becomes the Lua literal nil, so the call
            // still gets four arguments.
            if (string.IsNullOrEmpty(valueDueDate))
                valueDueDate = "nil";

            // This check runs only after all inputs have been read; a null selection yields a Lua
            // comment line and no call.
            if (selectedDataSource == null)
                return "-- !!! The block lacks the datasource !!!\n";

            // Importance is a bare word from the dropdown, so it is quoted here. Example: source
            // MyToDos, title 'T', content 'C', importance high and no due date give
            // data.MyToDos.createtask('T', 'C', 'high', nil).
            return $"data.{selectedDataSource}.createtask({valueTitle}, {valueContent}, '{selectedImportance}', {valueDueDate})\n";
        }
    }
}
