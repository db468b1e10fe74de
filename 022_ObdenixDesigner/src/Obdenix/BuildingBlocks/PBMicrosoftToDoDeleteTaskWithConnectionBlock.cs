/*
 * Defines a statement block that generates a Lua call deleting a task from a Microsoft To Do list
 * data source. The constructor builds a dropdown of MicrosoftToDoListElementInfo names, marking
 * the block invalid when the list is null or empty, and adds a String TASK input. GenerateCode
 * combines the selected source and the TASK expression into data.<source>.deletetask(...).
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_microsoft_todo_delete_task_con")]
    [BlockDescription(
        "Delete a Microsoft To Do task.",
        "Statement",
        "TASK:String",
        "Only available for MicrosoftToDoListElementInfo",
        "<block type=\"pb_microsoft_todo_delete_task_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"TASK\"> <block type=\"pb_microsoft_todo_create_task_with_return_value_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"TITLE\"> <block type=\"text_2\"> <field name=\"TEXT\">title</field> </block> </value> <value name=\"CONTENT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is some content</field> </block> </value> <field name=\"IMPORTANCE\">normal</field> <value name=\"DUE_DATE\"> <block type=\"pb_time_get_lua_date\"> <field name=\"TIME\">DateTime</field> </block> </value> </block> </value></block>"
        )]
    /// <summary>
    /// Block for generating Microsoft To Do values as Lua code.
    /// </summary>
    public class PBMicrosoftToDoDeleteTaskWithConnectionBlock : Block
    {
        public PBMicrosoftToDoDeleteTaskWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            string[] allMicrosoftToDoListDataSourceNames = DataHelper.GetDataElementNamesOfType<MicrosoftToDoListElementInfo>();
            // An empty or null name list flags the block invalid but does not stop the inputs from
            // being added.
            if (allMicrosoftToDoListDataSourceNames == null || allMicrosoftToDoListDataSourceNames.Length == 0)
                SetIsValid(false);

            FieldDropdown dropdown = new FieldDropdown(allMicrosoftToDoListDataSourceNames);

            AppendDummyInput()
                .AppendField(Loc("_General_InToDoList"))
                .AppendField(dropdown, "DATASOURCE");

            // TASK takes the task's ID string; the usage example connects the create-task block
            // that returns a value.
            AppendValueInput("TASK")
                .SetCheck("String")
                .AppendField(Loc("SnippetsCollection_Delete_Task").ToLower());

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_Delete_A_Microsoft_To_Do_Task"));
        }

        public override CodeInfo GenerateCode()
        {
            // selected data source name
            string selectedDataSource = (string)GetFieldValue("DATASOURCE");

            // get data of input
            string valueTask = Blockx.Lua.ValueToCode(this, "TASK", Order.Atomic);

            // Without a selected data source, a Lua comment line is emitted instead of the call.
            if (selectedDataSource == null)
                return "-- !!! The block lacks the datasource !!!\n";

            // If ValueToCode returns null, string interpolation inserts nothing. For example,
            // MyToDos with no TASK input gives data.MyToDos.deletetask().
            return $"data.{selectedDataSource}.deletetask({valueTask})\n";
        }
    }
}
