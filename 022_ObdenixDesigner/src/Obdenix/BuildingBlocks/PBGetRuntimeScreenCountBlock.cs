/*
 * Value block that emits runtime.screencount as a Number. Its description example shows the
 * intended pairing with the current screen index: comparing the index against the count minus one
 * detects the last screen, because the index starts at 0.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    // Traced through the example: with 4 screens the count is 4 and the indices run from 0 to 3.
    // The if branch logs Last screen only when the index equals 4 - 1 = 3.
    [TypeName("pb_get_runtime_screen_count")]
    [BlockDescription(Description = "Returns the number of defined screens.", Type = "Number", Values = "-", Example = "<block type=\"controls_ifelseif_growable\" ELSEIFS=\"0\">" +
    "<value name=\"IF0\">" +
        "<block type=\"logic_compare\" inputsInline=\"True\">" +
            "<value name=\"A\">" +
                "<block type=\"pb_get_runtime_current_screen_index\" />" +
            "</value>" +
            "<field name=\"OP\">EQ</field>" +
            "<value name=\"B\">" +
                "<block type=\"math_arithmetic\" inputsInline=\"True\">" +
                    "<value name=\"A\">" +
                        "<block type=\"pb_get_runtime_screen_count\" />" +
                    "</value>" +
                    "<field name=\"OP\">MINUS</field>" +
                    "<value name=\"B\">" +
                        "<block type=\"math_number\">" +
                            "<field name=\"NUM\">1</field>" +
                        "</block>" +
                    "</value>" +
                "</block>" +
            "</value>" +
        "</block>" +
    "</value>" +
    "<statement name=\"DO0\">" +
        "<block type=\"pb_log_text\">" +
            "<value name=\"VALUE\">" +
                "<block type=\"text\">" +
                    "<field name=\"TEXT\" xml:space=\"preserve\">Last screen</field>" +
                "</block>" +
            "</value>" +
        "</block>" +
    "</statement>" +
"</block>")]
    public class PBGetRuntimeScreenCountBlock : Block
    {
        public PBGetRuntimeScreenCountBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetScreenCount"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ReturnsTheNumberOfDefinedScreens_"));
        }
        public override CodeInfo GenerateCode()
        {
            // This is a field read at Order.Atomic, so inside math_arithmetic the MINUS operator
            // receives runtime.screencount without parentheses.
            return ($"runtime.screencount", Order.Atomic);
        }
    }
}
