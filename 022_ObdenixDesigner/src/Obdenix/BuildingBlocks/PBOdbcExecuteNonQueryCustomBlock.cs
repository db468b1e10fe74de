/*
 * A statement block runs a SQL statement through a configured ODBC connection in generated Lua.
 * The constructor loads the ODBC connections for a dropdown, marks the block invalid when none
 * exist, and adds a String input for the statement. GenerateCode emits a local variable bound to
 * the connection, followed by open, executenonquery and close calls in that order. ValidateCore
 * checks the selected connection id.
 */
namespace Obdenix.BuildingBlocks
{
    using System.Text;
    using static Obdenix.BuildingBlocks.Blockx;

    using static Constants;

    [TypeName("pb_odbc_executenonquery_custom", "pb_odbc_executenonquery_custom_2")]
    [BlockDescription(
        "Run a SQL query.",
        "Statement",
        "STATEMENT:String; CONNECTION:Enum",
        "Parameter `CONNECTION` must point to configured connection.")]
    public class PBOdbcExecuteNonQueryCustomBlock : Block
    {
        private string _type;

        public PBOdbcExecuteNonQueryCustomBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var connections = ConnectionHelper.GetOdbcConnections();
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            _type = data;
            AppendDummyInput()
                .AppendField(Loc("_General_ForConnection"))
                .AppendFieldDropdown(connections, "CONNECTION");

            AppendValueInput("STATEMENT")
                .SetCheck("String")
                .AppendField(Loc("_General_RunSQLQuery_1"));

            SetColour(BlocksHueFunctions, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_RunASQLQuery_"));
        }

        public override CodeInfo GenerateCode()
        {
            var connectionId = (string)GetFieldValue("CONNECTION");
            // Returns before any variable name is requested when no connection is chosen.
            if (connectionId.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            // Asks for a distinct name based on "con", so that several of these blocks in one
            // script each get their own local.
            var variable = Lua.Names.GetDistinctName("con", NameType.Variable);
            var statement = Lua.ValueToCode(this, "STATEMENT", Order.Atomic) ?? "''";

            var sb = new StringBuilder();
            // With the name con, the output is four lines: local con =
            // connections.getfromid('<id>'), con.open(), con.executenonquery(<statement>),
            // con.close(). The connection is opened before the statement runs and closed after it.
            sb.AppendLine($"local {variable} = connections.getfromid('{connectionId}')");
            sb.AppendLine($"{variable}.open()");
            sb.AppendLine($"{variable}.executenonquery({statement})");
            sb.AppendLine($"{variable}.close()");
            return sb.ToString();
        }

        protected override bool ValidateCore()
        {
            // Checks the id currently in CONNECTION against the ODBC connections, not just whether
            // any connection exists.
            return ValidationHelper.IsOdbcConnectionValid((string)GetFieldValue("CONNECTION"));
        }
    }
}
