/*
 * Defines a statement block that runs one SQL statement on an Oracle connection chosen from a
 * dropdown. The constructor builds the connection dropdown and a String-checked STATEMENT input,
 * and flags the block invalid when no Oracle connections exist. GenerateCode emits Lua that opens
 * the connection, executes the statement and closes it, and ValidateCore checks the selected
 * connection name.
 */
using System;
using System.Text;
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.ExtensionKit;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Run a SQL query.
    /// </summary>
    [TypeName("pb_oracle_executenonquery_custom", "pb_oracle_executenonquery_custom_2")]
    [BlockDescription("Run a SQL query.", "Statement", "STATEMENT:String; CONNECTION:Enum",
        "<block type=\"pb_oracle_executenonquery_custom\" data=\"sql\"><field name=\"CONNECTION\">2eGEmqQPRGUKDu7QNExNXuDgJpo=</field><value name=\"STATEMENT\"><block type=\"pb_text_build\" PLACEHOLDERS=\"[{&quot;n&quot;:&quot;Machine&quot;,&quot;r&quot;:[{&quot;s&quot;:61,&quot;e&quot;:71}]},{&quot;n&quot;:&quot;Step&quot;,&quot;r&quot;:[{&quot;s&quot;:76,&quot;e&quot;:83}]},{&quot;n&quot;:&quot;Process&quot;,&quot;r&quot;:[{&quot;s&quot;:88,&quot;e&quot;:98}]}]\"><field name=\"TEXT\">INSERT INTO MachineTestData\r\n(Machine, Step, Process)\r\nVALUES('#[Machine]#', '#[Step]#', '#[Process]#')</field><value name=\"PH_Machine\"><block type=\"pb_get_variable\"><field name=\"VAR\">Machine</field></block></value><value name=\"PH_Step\"><block type=\"pb_get_variable\"><field name=\"VAR\">Step</field></block></value><value name=\"PH_Process\"><block type=\"pb_get_variable\"><field name=\"VAR\">Process</field></block></value></block></value><next><block type=\"pb_list_method\" data=\"BS_reload_list_LIST~reload~True~False~True\"><field name=\"LIST\">Oracle_DS</field></block></next></block>")]
    public class PBOracleExecuteNonQueryCustomBlock : Obdenix.BuildingBlocks.Block
    {
        /// <summary>
        /// Holds the data string passed to the constructor.
        /// </summary>
        string _type;

        public PBOracleExecuteNonQueryCustomBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            var connections = ConnectionHelper.GetOracleConnections();

            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            _type = data;

            var input = AppendDummyInput();
            input.AppendField(Loc("_General_ForConnection"));
            input.AppendFieldDropdown(connections, "CONNECTION");

            var stmtInput = AppendValueInput("STATEMENT");
            stmtInput.SetCheck(new[] { "String" });
            stmtInput.AppendField(Loc("_General_RunSQLQuery_1"));

            SetColour(Constants.BlocksHueFunctions);

            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_RunASQLQuery_"));
        }

        public override CodeInfo GenerateCode()
        {
            // A missing connection yields a Lua comment line in place of code.
            string con = (string)GetFieldValue("CONNECTION");

            if (con.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the connection !!!\n";
            }
            else
            {
                // A distinct local name keeps several of these blocks in one script from sharing
                // the same local variable.
                string conVarName = Lua.Names.GetDistinctName("con", NameType.Variable);
                // An empty STATEMENT input gives an empty Lua string, so the call still gets an
                // argument. Example with the name con and connection DB1: local con =
                // connections.getfromid('DB1'), then con.open(), con.executenonquery(...) and
                // con.close(), each on its own line.
                string stmt = Lua.ValueToCode(this, "STATEMENT", Order.Atomic) ?? "''";

                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"local {conVarName} = connections.getfromid('{con}')");
                sb.AppendLine($"{conVarName}.open()");
                sb.AppendLine($"{conVarName}.executenonquery({stmt})");
                sb.AppendLine($"{conVarName}.close()"); 

                return sb.ToString();
            }
        }

        /// <summary>
        /// Validity depends only on the selected connection name, as checked by ValidationHelper.
        /// </summary>
        protected override bool ValidateCore()
        {
            string connectionName = (string)GetFieldValue("CONNECTION");
            return ValidationHelper.IsOracleConnectionValid(connectionName);
        }
    }
}
