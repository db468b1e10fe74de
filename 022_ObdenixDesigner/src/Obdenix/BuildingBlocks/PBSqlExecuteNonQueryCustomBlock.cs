/*
 * Defines a statement block that runs a SQL command against a SQL Server connection chosen from a
 * dropdown. The constructor fills the CONNECTION dropdown from ConnectionHelper and marks the
 * block invalid when no connection exists. GenerateCode emits Lua that looks the connection up by
 * id, opens it, runs the STATEMENT value as a non-query and closes it. ValidateCore checks the
 * chosen connection through ValidationHelper.
 */
using System.Text;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_sql_executenonquery_custom", "pb_sql_executenonquery_custom_2")]
    [BlockDescription("Führt einen SQL Server SQL Command aus.",
        "Statement", "STATEMENT:String; CONNECTION:Enum",
        "<block type=\"pb_sql_executenonquery_custom\" data=\"sql\"><field name=\"CONNECTION\">gYFUDLQZEwqqG2FMmPdMAlxqNmA=</field><value name=\"STATEMENT\"><block type=\"pb_text_build\" PLACEHOLDERS=\"[{&quot;n&quot;:&quot;Machine&quot;,&quot;r&quot;:[{&quot;s&quot;:68,&quot;e&quot;:78}]},{&quot;n&quot;:&quot;Step&quot;,&quot;r&quot;:[{&quot;s&quot;:82,&quot;e&quot;:89}]},{&quot;n&quot;:&quot;Process&quot;,&quot;r&quot;:[{&quot;s&quot;:93,&quot;e&quot;:103}]}]\"><field name=\"TEXT\">INSERT INTO dbo.MachineTestData\r\n(Machine, Step, Process) \r\n VALUES ('#[Machine]#','#[Step]#','#[Process]#')</field><value name=\"PH_Machine\"><block type=\"pb_get_variable\"><field name=\"VAR\">Machine</field></block></value><value name=\"PH_Step\"><block type=\"pb_get_variable\"><field name=\"VAR\">Step</field></block></value><value name=\"PH_Process\"><block type=\"pb_get_variable\"><field name=\"VAR\">Process</field></block></value></block></value><next><block type=\"pb_list_method\" data=\"BS_reload_list_LIST~reload~True~False~True\"><field name=\"LIST\">SQL_DS</field></block></next></block>")
    ]
    public class PBSqlExecuteNonQueryCustomBlock : Block
    {
        private string _type;
        
        
        public PBSqlExecuteNonQueryCustomBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            var connections = ConnectionHelper.GetSqlServerConnections();
            // A null or empty list is still passed to the dropdown below; only the validity flag
            // is cleared.
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            this._type = data;
            AppendDummyInput().AppendField(Loc("_General_ForConnection")).AppendFieldDropdown(connections, "CONNECTION");
            AppendValueInput("STATEMENT").SetCheck("String").AppendField(Loc("_General_RunSQLQuery_1"));
            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_RunASQLQuery_"));
        }
        
        public override CodeInfo GenerateCode()
        {
            var checkbox = GetFieldValue("CONNECTION") as string;
            // Without a selected connection, a Lua comment line is returned instead of code, so
            // generation still yields text.
            if (checkbox.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            // A distinct name keeps this local from clashing with other generated variables, so
            // two such blocks in one script do not declare the same local.
            var connVarName = Blockx.Lua.Names.GetDistinctName("con", NameType.Variable);
            // An unplugged STATEMENT becomes the empty Lua string '' so executenonquery still
            // receives an argument.
            var stmtCode = Blockx.Lua.ValueToCode(this, "STATEMENT", Order.None) ?? "''";

            var codeBuilder = new StringBuilder();
            // The connection is opened and closed inside this block's own code; the id is embedded
            // as a single-quoted Lua string.
            codeBuilder.AppendLine($"local {connVarName} = connections.getfromid('{checkbox}')");
            codeBuilder.AppendLine($"{connVarName}.open()");
            codeBuilder.AppendLine($"{connVarName}.executenonquery({stmtCode})");
            codeBuilder.AppendLine($"{connVarName}.close()");
            
            return codeBuilder.ToString();
        }

        protected override bool ValidateCore()
        {
            return ValidationHelper.IsSqlServerConnectionValid(GetFieldValue("CONNECTION") as string);
        }
    }
}
