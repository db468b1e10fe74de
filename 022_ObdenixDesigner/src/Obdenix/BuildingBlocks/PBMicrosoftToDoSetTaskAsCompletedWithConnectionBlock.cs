/*
 * Defines a statement block that generates a Lua call setting the completion state of a Microsoft
 * To Do task. The constructor fills a data-source dropdown with the MicrosoftToDoListElementInfo
 * names and flags the block invalid when none exist. It then adds a Boolean STATUS input followed
 * by a String TASK input. GenerateCode reads the selected source and both inputs and returns
 * data.<source>.settask(...), or a Lua comment line when no source is selected.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_microsoft_todo_set_task_as_completed_con")]
    [BlockDescription(
        "Set a Microsoft To Do task to completed.",
        "Statement",
        "STATUS:Boolean; TASK:String",
        "Only available for MicrosoftToDoListElementInfo",
        "<block type=\"pb_microsoft_todo_set_task_as_completed_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"STATUS\"> <block type=\"logic_boolean\" inputsInline=\"False\"> <field name=\"BOOL\">TRUE</field> </block> </value> <value name=\"TASK\"> <block type=\"pb_microsoft_todo_create_task_with_return_value_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"TITLE\"> <block type=\"text_2\"> <field name=\"TEXT\">title</field> </block> </value> <value name=\"CONTENT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is some content</field> </block> </value> <field name=\"IMPORTANCE\">normal</field> <value name=\"DUE_DATE\"> <block type=\"pb_time_get_lua_date\"> <field name=\"TIME\">DateTime</field> </block> </value> </block> </value></block>"
        )]
    /// <summary>
    /// Block for generating Microsoft To Do values as Lua code.
    /// </summary>
    public class PBMicrosoftToDoSetTaskAsCompletedWithConnectionBlock : Block
    {
        public PBMicrosoftToDoSetTaskAsCompletedWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            string[] allMicrosoftToDoListDataSourceNames = DataHelper.GetDataElementNamesOfType<MicrosoftToDoListElementInfo>();
            // A null or empty name list only marks the block invalid; the dropdown is still
            // created from that array.
            if (allMicrosoftToDoListDataSourceNames == null || allMicrosoftToDoListDataSourceNames.Length == 0)
                SetIsValid(false);

            FieldDropdown dropdown = new FieldDropdown(allMicrosoftToDoListDataSourceNames);

            AppendDummyInput()
                .AppendField(Loc("_General_InToDoList"))
                .AppendField(dropdown, "DATASOURCE");

            // STATUS comes first on the block, but it is passed as the second argument of settask.
            AppendValueInput("STATUS")
                .SetCheck("Boolean")
                .AppendField(Loc("SnippetsCollection_Set_Task_Completed").ToLower());

            // TASK expects the task ID string, for example the output of the create-task block
            // that returns a value.
            AppendValueInput("TASK")
                .SetCheck("String")
                .AppendField(Loc("SnippetsCollection_By_Task_Id").ToLower());

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_Set_A_Microsoft_To_Do_Task_To_Completed"));
        }

        public override CodeInfo GenerateCode()
        {
            // selected data source name
            string selectedDataSource = (string)GetFieldValue("DATASOURCE");

            // get data of input
            string valueTask = Blockx.Lua.ValueToCode(this, "TASK", Order.Atomic);
            // Neither TASK nor STATUS has a fallback, so a missing input leaves an empty argument
            // in the generated call.
            string valueStatus = Blockx.Lua.ValueToCode(this, "STATUS", Order.Atomic);

            if (selectedDataSource == null)
                return "-- !!! The block lacks the datasource !!!\n";

            // Arguments go in the order task, then status. Example: source MyToDos, TASK myId and
            // STATUS true give data.MyToDos.settask(myId, true).
            return $"data.{selectedDataSource}.settask({valueTask}, {valueStatus})\n";
        }
    }
}
