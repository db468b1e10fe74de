/*
 * Builds a statement block that writes a value to a PLC variable through a selected Beckhoff
 * connection and generates connections.getfromid('<id>').writevariable(program, variable, value).
 * The program and variable names are String inputs, and the value input accepts any type.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Allows to write a variable value to the Beckhoff PLC.
    /// </summary>
    [BlockDescription("Write variable value to the PLC.", "Statement", "PROGRAMNAME:String; CONNECTION:Enum; VARIABLENAME:String; VALUE:Any",
        "Parameter `CONNECTION` must point to configured connection. The type of `VALUE` must match the destination.")]
    [TypeName("pb_beckhoff_write_variable_con")]
    public class PBBeckhoffWriteVariableWithConnectionBlock : Block
    {
        public PBBeckhoffWriteVariableWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            var connections = ConnectionHelper.GetBeckhoffConnections();
            // Without connections the block is marked invalid but is still built.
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
                .AppendField(Loc("SnippetsCollection_SetVariable"));
            // VALUE has no type check, so a block of any type can connect to it.
            AppendValueInput("VALUE")
                .AppendField(Loc("_General_ToValue"));

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("SnippetsCollection_WriteVariableValueToThePlc"));
        }

        /// <summary>
        /// Each unconnected or empty input becomes nil, unlike the read block, which uses ''. A
        /// missing connection returns a comment line. For example, connection plc1 with codes P, N
        /// and V gives connections.getfromid('plc1').writevariable(P, N, V) followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var connection = GetFieldValue<string>("CONNECTION");
            var programName = Lua.ValueToCode(this, "PROGRAMNAME", Order.None);
            if (string.IsNullOrEmpty(programName)) programName = "nil";
            var variableName = Lua.ValueToCode(this, "VARIABLENAME", Order.None);
            if (string.IsNullOrEmpty(variableName)) variableName = "nil";
            var variableValue = Lua.ValueToCode(this, "VALUE", Order.None);
            if (string.IsNullOrEmpty(variableValue)) variableValue = "nil";

            if (connection.IsNullOrEmpty()) return "-- !!! The block lacks the connection !!!\n";

            return $"connections.getfromid('{connection}').writevariable({programName}, {variableName}, {variableValue})\n";
        }
    }
}
