/*
 * Defines a brush-valued block that builds a brush from a hex string supplied by the string-typed
 * COLOR input.
 */
using System;
using System.Linq;
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_brush_hex")]
    [BlockDescription("Create color from hex value (e.g. #FFA500).", "Brush", "String",
        "<block type=\"pb_get_brush_hex\">" +
            "<value name=\"COLOR\">" +
                "<block type=\"text_2\">" +
                    "<field name=\"TEXT\" xml:space=\"preserve\">#FFFFFF</field>" +
                "</block>" +
            "</value>" +
        "</block>")]
    public class PBGetBrushFromHexBlock : Block
    {
        public PBGetBrushFromHexBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendValueInput("COLOR")
                .SetCheck(DataType.String)
                .AppendField(Loc("_General_ColorFromHexValue"));

            SetColour(Constants.BlocksHueBrushControl);
            SetOutput(true, DataType.Brush);
            SetToolTip(Loc("_General_CreateBrushFromHexValue_AACCFF_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The COLOR input's code is used as the argument at no particular precedence. When the
            // input is unconnected, the quoted literal is used, giving
            // brushes.fromhex('#00FF00FF').
            string color = Lua.ValueToCode(this, "COLOR", Order.None) ?? "'#00FF00FF'";
            return ($"brushes.fromhex({color})", Order.Atomic);
        }
    }
}
