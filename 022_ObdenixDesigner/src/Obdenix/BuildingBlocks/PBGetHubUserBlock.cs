/*
 * Value block with no inputs that yields a String by emitting the Lua call obdenix.gethubuser().
 * The generated text is the same for every instance.
 */
using System;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_hub_user")]
    [BlockDescription(Description = "Get the e-mail of the Obdenix Hub user who called this global function. Returns an empty string when the function was not called from the Hub.", Type = "String", Values = "-", Example = "<block type=\"pb_show_notification\" inputsInline=\"False\"><field name=\"TYPE\">INFO</field><value name=\"MESSAGE\"><block type=\"pb_get_hub_user\" /></value><field name=\"DURATION\">5</field><field name=\"DURATIONSELECTOR\">SEC</field></block>")]
    public class PBGetHubUserBlock : Block
    {
        public PBGetHubUserBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendField(Loc("PBGetHubUserBlock_GetHubUser"));

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc("PBGetHubUserBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Order.High is used as for the other call-style blocks here, so an operator that
            // binds tighter wraps the call in parentheses. The table is obdenix, not obdenixhub as
            // in the hub URL and connection blocks.
            return ("obdenix.gethubuser()", Order.High);
        }
    }
}
