/*
 * Builds a value block that reads a PLC variable through a selected Beckhoff connection and yields
 * the Lua expression connections.getfromid('<id>').readvariable(program, variable). The connection
 * is a dropdown field, the program and variable names are String inputs, and the output can
 * connect where String, Number or Boolean is accepted.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Allows to read a variable value from the Beckhoff PLC.
    /// </summary>
    [BlockDescription("Read variable value from the PLC.", "None", "PROGRAMNAME:String; CONNECTION:Enum; VARIABLENAME:String",
        "Parameter `CONNECTION` must point to configured connection.")]
    [TypeName("pb_beckhoff_read_variable_con")]
    public class PBBeckhoffReadVariableWithConnectionBlock : Block
    {
        public PBBeckhoffReadVariableWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            var connections = ConnectionHelper.GetBeckhoffConnections();
            // Without connections the block is marked invalid but is still built, with an empty
            // dropdown source.
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            AppendDummyInput()
                .AppendField(Loc("_General_ForConnection"))
                .AppendFieldDropdown(connections, "CONNECTION");
            AppendValueInput("PROGRAMNAME")
                .SetCheck("String")
                .AppendField(Loc("_General_FürsProgramm"));
            AppendValueInput("VARIABLENAME")
                .SetCheck("String")
                .AppendField(Loc("SnippetsCollection_GetValueOfVariable"));
            
            SetColour(Constants.BlocksHueFunctions);
            // The output is declared with three types because the variable read from the PLC may
            // have any of them.
            SetOutput(true, "String", "Number", "Boolean");

            SetToolTip(Loc("SnippetsCollection_ReadVariableValueFromThePlc"));
        }

        /// <summary>
        /// Unconnected or empty name inputs fall back to ''. A missing connection returns a comment
        /// line instead of an expression, and the tuple is returned as the CodeInfo result.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var connection = GetFieldValue<string>("CONNECTION");
            var programName = Lua.ValueToCode(this, "PROGRAMNAME", Order.None);
            var variableName = Lua.ValueToCode(this, "VARIABLENAME", Order.None);
            if (programName.IsNullOrEmpty()) programName = "''";
            if (variableName.IsNullOrEmpty()) variableName = "''";

            if (connection.IsNullOrEmpty()) return "-- !!! The block lacks the connection !!!\n";

            // Returned as an expression with Order.None so the calling block decides on
            // parentheses. Unconnected program or variable inputs are inserted as empty Lua
            // strings.
            return ($"connections.getfromid('{connection}').readvariable({programName}, {variableName})", Order.None);
        }
    }
}
