/*
 * Block whose data string selects one of four table-row actions. With getcelltext it becomes a
 * String value block with a numeric column input; with setcelltext, colorrowtext or
 * colorrowbackground it becomes a statement block. The constructor builds the inputs for the
 * chosen action, and GenerateCode branches on the same stored value to emit a table.* Lua call, so
 * both methods must accept the same action strings.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_table_datarow_loaded_parameter")]
    [BlockDescription(Description = "Get table cell text.", Type = "String", Parameter = "<Parameter>")]
    public class PBGetTableDataRowLoadedParameterBlock : Block
    {
        /// <summary>
        /// This holds the lower-cased action, set once in the constructor and read by GenerateCode.
        /// Only the four values tested below survive construction.
        /// </summary>
        private string _action;

        public PBGetTableDataRowLoadedParameterBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Lower-casing makes data such as GetCellText and getcelltext select the same action.
            _action = data.GetOrThrowIfNullOrEmpty("data", "No action defined for block.").ToLowerInvariant();

            if (_action == "getcelltext")
            {
                AppendValueInput("COLINDEX")
                        .SetCheck("Number")
                        .AppendField(Loc("_General_GetTableCellTextForColumnIndex"));

                SetOutput(true, "String");
                SetToolTip(Loc("_General_GetTableCellText_"));
            }
            else if (_action == "setcelltext")
            {
                AppendValueInput("COLINDEX")
                        .SetCheck("Number")
                        .AppendField(Loc("_General_SetTableCellTextForColumnIndex"));
                AppendValueInput("TEXT")
                        .SetCheck("String")
                        .AppendField(Loc("_General_ToText"));

                SetPreviousStatement(true);
                SetNextStatement(true);
                SetToolTip(Loc("_General_SetTableCellText_"));
            }
            else if (_action == "colorrowtext")
            {
                AppendValueInput("COLOR")
                        .SetCheck("Brush")
                        .AppendField(Loc("_General_ColorRowTextWithColor"));

                SetPreviousStatement(true);
                SetNextStatement(true);
                SetToolTip(Loc("_General_ColorRowText_"));
            }
            else if (_action == "colorrowbackground")
            {
                AppendValueInput("COLOR")
                        .SetCheck("Brush")
                        .AppendField(Loc("_General_ColorRowBackgroundWithColor"));

                SetPreviousStatement(true);
                SetNextStatement(true);
                SetToolTip(Loc("_General_ColorRowBackground_"));
            }
            else
            {
                // Any other action string aborts construction with a BlockException.
                throw new BlockException("Passed action is not valid.");
            }

            SetColour(Constants.BlocksHueGetList);
        }
        public override CodeInfo GenerateCode()
        {
            if (_action == "getcelltext")
            {
                // Each generated call passes the Lua name e, which this block never defines, so it
                // relies on the surrounding generated code to supply e. A missing column input
                // falls back to column 0.
                var arg1 = Lua.ValueToCode(this, "COLINDEX", Order.High) ?? "0";

                return ($"table.getcelltext(e, {arg1})", Order.Atomic);
            }
            if (_action == "setcelltext")
            {
                var arg1 = Lua.ValueToCode(this, "COLINDEX", Order.High) ?? "0";
                var arg2 = Lua.ValueToCode(this, "TEXT", Order.Additive) ?? "''";

                // Statement forms return a bare string ending in a newline, so the next statement
                // starts on its own line. An empty TEXT input becomes the Lua literal ''.
                return $"table.setcelltext(e, {arg1}, {arg2})\n";
            }
            if (_action == "colorrowtext")
            {
                var arg1 = Lua.ValueToCode(this, "COLOR", Order.High) ?? "brushes.red";

                return $"table.colorrowtext(e, {arg1})\n";
            }
            if (_action == "colorrowbackground")
            {
                var arg1 = Lua.ValueToCode(this, "COLOR", Order.High) ?? "brushes.red";

                // colorrowbackground maps to the Lua function table.colorrow, whose name does not
                // match the action. Both colour actions fall back to brushes.red when COLOR is
                // empty.
                return $"table.colorrow(e, {arg1})\n";
            }

            throw new BlockException("Unable to generate code, since passed action is not valid.");
        }
    }
}
