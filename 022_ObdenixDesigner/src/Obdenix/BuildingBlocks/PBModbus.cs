/*
 * Two statement blocks write to a Modbus connection picked from the configured ones: one writes a
 * boolean to a single coil, the other a number to a single register. Each constructor loads the
 * Modbus connections, marks the block invalid when there are none, and lays out an address input
 * holding the connection dropdown, followed by a value input. Code generation turns both inputs
 * into Lua through Lua.ValueToCode and emits a call on the connection looked up by its id.
 * ValidateCore separately checks that the selected id is a valid Modbus connection.
 */
namespace Obdenix.BuildingBlocks
{
    using static Obdenix.BuildingBlocks.Blockx;

    using static Constants;

    [TypeName("pb_modbus_write_single_coil_con", "pb_modbus_write_single_coil_con_2")]
    [BlockDescription(
        "Write single coil.",
        "Statement",
        "ADDRESS:Number; CONNECTION:Enum; VALUE:Boolean",
        "<block type=\"pb_modbus_write_single_coil_con\"><field name=\"CONNECTION\">J8L9n/gRsYtZHNkrombr0f7oD14=</field><value name=\"ADDRESS\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value><value name=\"VALUE\"><block type=\"logic_boolean\"><field name=\"BOOL\">FALSE</field></block></value><next><block type=\"pb_list_method\" data=\"BS_reloadandawait_list_LIST~reloadandawait~True~False~True\"><field name=\"LIST\">Modbus</field></block></next></block>"
        )]
    public class PBModbusWriteSingleCoilWithConnectionBlock : Block
    {
        public PBModbusWriteSingleCoilWithConnectionBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The same connection set feeds both the validity check and the dropdown options, so
            // an empty set gives an invalid block with an empty dropdown.
            var connections = ConnectionHelper.GetModbusConnections();
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            // The connection dropdown sits on the ADDRESS row so the block reads as one sentence;
            // the "Number" check limits what can plug into the address.
            AppendValueInput("ADDRESS")
                .SetCheck("Number")
                .AppendField(Loc("_General_ForConnection"))
                .AppendFieldDropdown(connections, "CONNECTION")
                .AppendField(Loc("_General_AnDerAdresse"));

            // VALUE only accepts Boolean blocks, matching a coil's on/off state.
            AppendValueInput("VALUE")
                .SetCheck("Boolean")
                .AppendField(Loc("_General_SchreibeCoil"));

            SetColour(BlocksHueFunctions, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_EinzelnenWertSchreiben_"));
        }

        public override CodeInfo GenerateCode()
        {
            var connectionId = (string)GetFieldValue("CONNECTION");
            // An unplugged input falls back to '', an empty Lua string literal, so the call keeps
            // both arguments.
            var value = Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";
            var address = Lua.ValueToCode(this, "ADDRESS", Order.Atomic) ?? "''";
            // With connection id X, the output is
            // connections.getfromid('X').writesinglecoil(<address>, <value>); an empty id produces
            // a Lua comment instead.
            return connectionId.IsNullOrEmpty() ? "-- !!! The block lacks the connection !!!\n" : $"connections.getfromid('{connectionId}').writesinglecoil({address}, {value})\n";
        }

        /// <summary>
        /// Checks the id currently held in CONNECTION, not merely whether any Modbus connection
        /// exists as the constructor does.
        /// </summary>
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsModbusConnectionValid((string)GetFieldValue("CONNECTION"));
        }
    }

    [TypeName("pb_modbus_write_single_register_con", "pb_modbus_write_single_register_con_2")]
    [BlockDescription(
        "Write single register.",
        "Statement",
        "ADDRESS:Number; CONNECTION:Enum; VALUE:Number",
        "Parameter `CONNECTION` must point to configured connection. The type of `VALUE` must match the destination.")]
    public class PBModbusWriteSingleRegisterWithConnectionBlock : Block
    {
        public PBModbusWriteSingleRegisterWithConnectionBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var connections = ConnectionHelper.GetModbusConnections();
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            AppendValueInput("ADDRESS")
                .SetCheck("Number")
                .AppendField(Loc("_General_ForConnection"))
                .AppendFieldDropdown(connections, "CONNECTION")
                .AppendField(Loc("_General_AnDerAdresse"));

            // VALUE is checked as Number here, unlike the coil block's Boolean; the description
            // requires its type to match the destination register.
            AppendValueInput("VALUE")
                .SetCheck("Number")
                .AppendField(Loc("_General_SchreibeRegister"));

            SetColour(BlocksHueFunctions, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_RegisterwertSchreiben_"));
        }

        public override CodeInfo GenerateCode()
        {
            var connectionId = (string)GetFieldValue("CONNECTION");
            var value = Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";
            var address = Lua.ValueToCode(this, "ADDRESS", Order.Atomic) ?? "''";
            // Same shape as the coil block, but it calls writesingleregister on the looked-up
            // connection.
            return connectionId.IsNullOrEmpty() ? "-- !!! The block lacks the connection !!!\n" : $"connections.getfromid('{connectionId}').writesingleregister({address}, {value})\n";
        }

        protected override bool ValidateCore()
        {
            return ValidationHelper.IsModbusConnectionValid((string)GetFieldValue("CONNECTION"));
        }
    }
}
