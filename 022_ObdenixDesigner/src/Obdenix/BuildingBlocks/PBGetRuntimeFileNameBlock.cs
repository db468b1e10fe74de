/*
 * Value block with no inputs that emits runtime.filename as a String expression. It can plug into
 * any String socket, such as the VALUE input of pb_log_text in its description example.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_file_name")]
    [BlockDescription(Description = "The file name of the current shown project.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"pb_get_runtime_file_name\" /></value></block>")]
    public class PBGetRuntimeFileNameBlock : Block
    {
        public PBGetRuntimeFileNameBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_FileName"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("SnippetsCollection_TheNameOfTheCurrentShownScreen_"));
        }
        public override CodeInfo GenerateCode()
        {
            // This is a plain field read returned at Order.Atomic, so it never needs parentheses
            // when nested in a larger expression.
            return ($"runtime.filename", Order.Atomic);
        }
    }
}
