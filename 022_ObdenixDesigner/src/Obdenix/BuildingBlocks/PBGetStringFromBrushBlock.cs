/*
 * Defines a string-valued block that converts a brush from its brush-typed COLOR input into text
 * by emitting a call to brushes.tostring.
 */
using System;
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_string_from_brush")]

    [BlockDescription("Convert to string", "String", "COLOR:Brush",
    "<block type=\"pb_log_text\"> " +
        "<value name=\"VALUE\"> " +
        "<block type=\"text_2\"> " +
        "<field name=\"TEXT\">Shows #FF0000 as string: </field> " +
        "<value name=\"VALUE\"> " +
        "<block type=\"pb_get_string_from_brush\"> " +
        "<value name=\"COLOR\"> " +
        "<block type=\"pb_colour_picker\"> " +
        "<field name=\"COLOUR\">#ff0000</field> " +
        "</block> " +
        "</value> " +
        "</block> " +
        "</value> " +
        "</block> " +
        "</value>" +
    "</block>")]

    public class PBGetStringFromBrushBlock : Block
    {
        public PBGetStringFromBrushBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The brush check on COLOR lets only brush-valued blocks, such as the colour picker,
            // plug in here.
            AppendValueInput("COLOR")
                .SetCheck(DataType.Brush)
                .AppendField(Loc("_General_ConvertToText"));

            SetColour(Constants.BlocksHueBrushControl);
            SetOutput(true, DataType.String);
            SetToolTip(Loc("_General_ConvertToText"));
        }

        public override CodeInfo GenerateCode()
        {
            // An unconnected COLOR input falls back to brushes.aliceblue, so the result becomes
            // brushes.tostring(brushes.aliceblue).
            string color = Lua.ValueToCode(this, "COLOR", Order.None) ?? "brushes.aliceblue";
            return ($"brushes.tostring({color})", Order.Atomic);
        }
    }
}
