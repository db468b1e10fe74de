/*
 * Value block that emits the Lua field runtime.currentscreenindex as a Number. The block
 * description says the index starts at 0, which matters whenever it is compared against the screen
 * count.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_current_screen_index")]
    [BlockDescription(Description = "Returns the index of the current screen starting with 0.", Type = "Number", Values = "-", Example = "<block type=\"pb_log_text\">" +
    "<value name=\"VALUE\">" +
        "<block type=\"pb_get_runtime_current_screen_index\" />" +
    "</value>" +
"</block>")]
    public class PBGetRuntimeGetCurrentScreenIndexBlock : Block
    {
        public PBGetRuntimeGetCurrentScreenIndexBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetCurrentScreenIndex"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ReturnsTheIndexOfTheCurrentScreen_"));
        }
        public override CodeInfo GenerateCode()
        {
            // Because the index starts at 0, three screens give the values 0, 1 and 2. The last
            // screen is therefore runtime.screencount minus 1, which is what the screen count
            // block's example tests.
            return ($"runtime.currentscreenindex", Order.Atomic);
        }
    }
}
