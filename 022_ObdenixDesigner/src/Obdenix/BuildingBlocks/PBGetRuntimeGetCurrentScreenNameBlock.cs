/*
 * Value block that emits runtime.currentscreenname as a String expression. Paired with the index
 * block, it lets a program branch on the shown screen by name instead of by position.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_current_screen_name")]
    [BlockDescription(Description = "Returns the name of the current screen.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\">" +
        "<value name=\"VALUE\">" +
            "<block type=\"pb_get_runtime_current_screen_name\" />" +
        "</value>" +
    "</block>")]
    public class PBGetRuntimeGetCurrentScreenNameBlock : Block
    {
        public PBGetRuntimeGetCurrentScreenNameBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetCurrentScreenName"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheNameOfTheCurrentScreen_"));
        }
        public override CodeInfo GenerateCode()
        {
            // This is a bare field read at Order.Atomic, so outer expressions use it without added
            // parentheses.
            return ($"runtime.currentscreenname", Order.Atomic);
        }
    }
}
