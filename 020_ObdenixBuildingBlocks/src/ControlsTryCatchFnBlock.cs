/*
 * Expression block that runs its RUN statements through trycatchfn and, on failure, copies the
 * error's message, type and code into three chosen variables. GenerateCode resolves the three
 * variable names, wraps the statements in an anonymous function closed by "end", and builds a
 * handler function(e) that assigns e.message, e.type and e.code. It passes both functions to
 * trycatchfn and returns that call with Order.Atomic as the block's Boolean output.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Registered under two type names, so XML using either "controls_trycatchfn" or
    /// "controls_trycatch" maps to this block.
    /// </summary>
    [TypeName("controls_trycatchfn", "controls_trycatch")]
    [BlockDescription(
        description: "Executes code protected and intercepts errors. Returns `true` if successful, otherwise `false`.",
        output: "Boolean",
        fields: "ERRMSGVAR:VariableRef; ERRTYPEVAR:VariableRef; ERRCODEVAR:VariableRef",
        examples: "<block type=\"controls_trycatchfn\"><statement name=\"RUN\"><block type=\"pb_list_method\" data=\"BS_reloadandawait_list_LIST~reloadandawait~True~False~True\"><field name=\"LIST\">Hub_Calendar_Values</field></block></statement></block>"
    )]
    public class ControlsTryCatchFnBlock : Block
    {
        public ControlsTryCatchFnBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendDummyInput().AppendField(this.Loc("ControlsTryCatchFnBlock_TryRun"));
            base.AppendStatementInput("RUN");

            base.AppendDummyInput().AppendField(this.Loc("ControlsTryCatchFnBlock_OnFailureSet"));
            base.AppendDummyInput().AppendFieldVariable("errmsg", "String", "ERRMSGVAR").AppendField(this.Loc("ControlsTryCatchFnBlock_ToErrorMessage"));
            base.AppendDummyInput().AppendFieldVariable("errtype", "String", "ERRTYPEVAR").AppendField(this.Loc("ControlsTryCatchFnBlock_ToType"));
            base.AppendDummyInput().AppendField(this.Loc("ControlsTryCatchFnBlock_And")).AppendFieldVariable("errcode", "String", "ERRCODEVAR").AppendField(this.Loc("ControlsTryCatchFnBlock_ToCode"));

            base.SetOutput(true, new string[] { "Boolean" });
            base.SetInputsInline(false);

            base.SetColour(Constants.BlocksHueLoops);
            base.SetToolTip(this.Loc("ControlsTryCatchFnBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Each variable field value is turned into its generated-code name with
            // NameType.Variable before being used as an assignment target in the handler.
            string messageVariable = Blockx.Lua.Names.GetName((string)base.GetFieldValue("ERRMSGVAR"), NameType.Variable);
            string typeVariable = Blockx.Lua.Names.GetName((string)base.GetFieldValue("ERRTYPEVAR"), NameType.Variable);
            string codeVariable = Blockx.Lua.Names.GetName((string)base.GetFieldValue("ERRCODEVAR"), NameType.Variable);

            // "end" closes the anonymous function() opened in the result string, and it is
            // indented together with the statement body by three spaces.
            string body = Blockx.Lua.PrefixLines(Blockx.Lua.StatementToCode(this, "RUN") + "end", "   ");

            string handler = Blockx.Lua.PrefixLines(
                "function(e)\n"
                + "   " + messageVariable + " = e.message\n"
                + "   " + typeVariable + " = e.type\n"
                + "   " + codeVariable + " = e.code\n"
                + "end", "   ");

            // Example shape with one statement f() and variables m, t, c: "trycatchfn(function()",
            // then the indented f() and end, then a comma, then the indented handler assigning m,
            // t and c, then ")".
            return ($"trycatchfn(function()\n{body},\n{handler})\n", Order.Atomic);
        }
    }
}
