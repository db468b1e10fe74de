/*
 * Defines an expression block that builds the same createtask call as the statement variant but
 * returns it as a String value. The usage example stores that value in a variable, and other To Do
 * blocks take it as a task ID. The constructor fills a data-source dropdown from the
 * MicrosoftToDoListElementInfo names and marks the block invalid when none exist. It then adds the
 * title, content, importance and due-date inputs. GenerateCode assembles the arguments, and it
 * returns a Lua comment line instead when no data source is selected.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_microsoft_todo_create_task_with_return_value_con")]
    [BlockDescription(
        "Create a Microsoft To Do task.",
        "String",
        "TITLE:String; CONTENT:String; DUE_DATE:Number",
        "Only available for MicrosoftToDoListElementInfo",
        "<block type=\"pb_set_variable\"> <field name=\"VAR\">MyID</field> <value name=\"VALUE\"> <block type=\"pb_microsoft_todo_create_task_with_return_value_con\"> <field name=\"DATASOURCE\">MyToDos</field> <value name=\"TITLE\"> <block type=\"text_2\"> <field name=\"TEXT\">title</field> </block> </value> <value name=\"CONTENT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is some content</field> </block> </value> <field name=\"IMPORTANCE\">normal</field> <value name=\"DUE_DATE\"> <block type=\"pb_time_get_lua_date\"> <field name=\"TIME\">DateTime</field> </block> </value> </block> </value></block>"
    )]
    /// <summary>
    /// Block for generating Microsoft To Do values as Lua code.
    /// </summary>
    public class PBMicrosoftToDoCreateTaskWithReturnValueWithConnectionBlock : Block
    {
        /// <summary>
        /// One dropdown instance with the fixed choices low, normal and high; "normal" is
        /// preselected and appears quoted in the generated call.
        /// </summary>
        private readonly FieldDropdown importanceField = new FieldDropdown(new string[]
       {
            "low",
            "normal",
            "high"
       }, "normal");

        public PBMicrosoftToDoCreateTaskWithReturnValueWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            string[] allMicrosoftToDoListDataSourceNames = DataHelper.GetDataElementNamesOfType<MicrosoftToDoListElementInfo>();
            // With no To Do list data elements the block is flagged invalid, but its inputs are
            // still built.
            if (allMicrosoftToDoListDataSourceNames == null || allMicrosoftToDoListDataSourceNames.Length == 0)
                SetIsValid(false);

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
            // A String output with no previous or next connection lets this block plug into String
            // inputs, such as TASK on the delete and set-completed blocks.
            SetOutput(true, "String");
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
            // Title and content are inserted without a fallback.
            string valueContent = Blockx.Lua.ValueToCode(this, "CONTENT", Order.Atomic);
            string valueDueDate = Blockx.Lua.ValueToCode(this, "DUE_DATE", Order.Atomic);
            // A missing due date becomes nil, so the call keeps its four-argument shape.
            if (string.IsNullOrEmpty(valueDueDate))
                valueDueDate = "nil";

            // A null data source returns the comment text rather than a createtask expression.
            if (selectedDataSource == null)
                return "-- !!! The block lacks the datasource !!!\n";

            // Unlike the statement variant, this has no trailing newline and is tagged
            // Order.Atomic, so the call can sit inside another expression. Example:
            // data.MyToDos.createtask('T', 'C', 'normal', nil).
            return ($"data.{selectedDataSource}.createtask({valueTitle}, {valueContent}, '{selectedImportance}', {valueDueDate})", Order.Atomic);
        }
    }
}
