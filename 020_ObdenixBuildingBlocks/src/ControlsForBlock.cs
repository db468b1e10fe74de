/*
 * Builds a counting loop block that generates a Lua numeric for statement over the variable chosen
 * in VAR, with bounds from the FROM and TO inputs. VAR stores a variable ID, and the tooltip, the
 * generator and the context menu each resolve it through the workspace or the Lua name table. The
 * context menu gains one entry tagged CREATEOLOOPVARGET. UpdateContextMenu relabels it with the
 * current variable name, and OnContextMenuItemClicked turns it into a variables_get block for that
 * variable, placed next to this loop.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_for")]
    [BlockDescription(
    "Counts variable `VAR` from `FROM` to `TO` (incl./excl. depending on runtime; usually incl.).",
    "Statement",
    "FROM:Number; VAR:VariableRef; TO:Number",
   "<block type=\"controls_for\"><field name=\"VAR\" variabletype=\"Number\">i</field><value name=\"FROM\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value><value name=\"TO\"><block type=\"math_decrement_number\"><value name=\"VALUE\"><block type=\"pb_list_count\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field></block></value><value name=\"DELTA\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block></value><statement name=\"DO\"><block type=\"pb_hublist_add_listitem_fix\"><field name=\"LIST\">Hub_T_KpiValues_WritingOnly</field><value name=\"_p0\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">Actual</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p1\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">Comment</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p2\"><block type=\"pb_time_get_datetime_format\"><field name=\"TIME\">Time_DateTime</field><field name=\"LANG\">EN</field><value name=\"FORMAT\"><block type=\"text\"><field name=\"TEXT\">yyyyMMddHHmmss</field></block></value></block></value><value name=\"_p3\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">DepartmentID</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p5\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">KpiID</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p7\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">OwnerID</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p8\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">ShiftID</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p9\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">Target</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"_p10\"><block type=\"pb_get_listitem_column_index\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field><field name=\"COLUMN\">ValueDate</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value></block></statement><next><block type=\"pb_list_method\" data=\"BS_reload_list_LIST~reload~True~False~True\"><field name=\"LIST\">Hub_T_KpiValues</field><next><block type=\"pb_set_variable\"><field name=\"VAR\">VarB_Show_Import_Popup</field><value name=\"VALUE\"><block type=\"logic_boolean\"><field name=\"BOOL\">FALSE</field></block></value><next><block type=\"pb_show_notification\"><field name=\"TYPE\">INFO</field><value name=\"MESSAGE\"><block type=\"text\"><field name=\"TEXT\">Die Daten wurden erfolgreich importiert.</field></block></value><field name=\"DURATION\">2</field><field name=\"DURATIONSELECTOR\">SEC</field></block></next></block></next></block></next></block>"
    )]
    public class ControlsForBlock : Block
    {
        public ControlsForBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The FROM input carries the leading label, the variable field and the "from" label.
            // With SetInputsInline, FROM and TO then read as one inline sentence.
            AppendValueInput("FROM").SetCheck("Number").AppendField(Loc("_General_CountWith")).AppendFieldVariable(null, "Number", "VAR").AppendField(Loc("_General_From"));
            AppendValueInput("TO").SetCheck("Number").AppendField(Loc("_General_To3"));
            AppendStatementInput("DO").AppendField(Loc("_General_Do"));
            SetInputsInline(true);
            
            SetColour(Constants.BlocksHueLoops);
            SetPreviousStatement(true);
            
            SetNextStatement(true);
            SetToolTip(() =>
            {
                // The field holds a variable ID, not a name; an unknown ID gives a null variable,
                // and the tooltip then shows "?".
                var variableID = (string)GetFieldValue("VAR");
                var variable = Workspace.GetVariableByID(variableID);
                return Loc("ControlsForBlock_ToolTip_0", variable?.Name ?? "?");
            });
        }

        public override CodeInfo GenerateCode()
        {
            string variableID = (string)GetFieldValue("VAR");
            // Without a selected variable the loop counts with the fixed name i. Otherwise the ID
            // is mapped to the Lua identifier registered for that variable.
            string variableName = variableID == null ? "i" : Blockx.Lua.Names.GetName(variableID, NameType.Variable);
            // Both bounds are requested at Order.None because each stands alone between the comma
            // separators. An empty socket becomes 0, so a block with no inputs emits for i = 0, 0
            // and runs its body once.
            var from = Blockx.Lua.ValueToCode(this, "FROM", Order.None) ?? "0";
            var to = Blockx.Lua.ValueToCode(this, "TO", Order.None) ?? "0";
            var doStatement = Blockx.Lua.StatementToCode(this, "DO");
            
            // The body passes through AddContinueLabel, the step shared by every loop block here,
            // before it is wrapped in the for statement.
            doStatement = Blockx.Lua.AddContinueLabel(doStatement);
            // Lua evaluates both bounds once and includes the end value. FROM 0 and TO 3 run the
            // body with 0, 1, 2 and 3, which is why the description example subtracts 1 from a
            // count to stop at the last zero-based index.
            return $"for {variableName} = {from}, {to} do\n{doStatement}end\n";
        }

        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            switch (position)
            {
                // The entry is added only at the BeforeWrapIn position; every other position adds
                // nothing from this override.
                case ContextMenuBlockPositions.BeforeWrapIn:
                    var menuItem = new MenuItem();
                    menuItem.Header = Loc("_General_CreateOppositeBlock");
                    // The tag is the action ID matched later in UpdateContextMenu and
                    // OnContextMenuItemClicked, so all three strings must stay identical.
                    menuItem.Tag = "CREATEOLOOPVARGET";
                    menuItem.Click += OnContextMenuItemClicked;
                    contextMenu.Items.Add(menuItem);
                    return;
            }
        }

        protected override void UpdateContextMenu()
        {
            if (ContextMenu != null)
            {
                foreach (MenuItem menuItem in ContextMenu.Items)
                {
                    // The label is refreshed on each menu update so it follows a renamed or
                    // reselected variable. When no variable resolves, the generic header set at
                    // creation stays.
                    if (menuItem.Tag as string == "CREATEOLOOPVARGET")
                    {
                        var variable = Workspace.GetVariableByID((string)GetFieldValue("VAR"));
                        if (variable != null)
                        {
                            menuItem.Header = Loc("_General_Create_Get_0_", variable.Name);
                        }
                    }
                }
            }
            // The base update runs after the relabelling.
            base.UpdateContextMenu();
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                string actionID = GetContextMenuActionID(sender);
                // Only this tag is handled here; any other action goes to the base handler.
                if (actionID == "CREATEOLOOPVARGET")
                {
                    var variable = Workspace.GetVariableByID((string)GetFieldValue("VAR"));
                    // Nothing is created when the VAR ID no longer resolves to a workspace
                    // variable.
                    if (variable != null)
                    {
                        SetCurrentPosition();
                        // The new block's data string has the form name~type, the same form as the
                        // variables_get blocks in the description example (i~Number).
                        var block = Workspace.CreateBlock("variables_get", null, variable.Name + "~" + variable.Type, null);
                        // The position is searched near this block using its rendered width and
                        // height, so the new getter is placed beside the loop.
                        var position = Workspace.FindPositionNearBy(this, ActualWidth, ActualHeight);
                        Workspace.AddBlock(block, position.X, position.Y, true);
                    }
                }
                else
                {
                    base.OnContextMenuItemClicked(sender, e);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the menu action is logged and does not propagate out of the
                // click handler.
                LogHelper.Error(ex);
            }
        }
    }
}
