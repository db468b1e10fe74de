/*
 * Defines a block that combines three numeric inputs for red, green and blue into a Lua brush
 * expression. The constructor appends the three inputs right-aligned under localized labels.
 * GenerateCode reads each input's code and formats the three values as a six-digit hex string,
 * which it passes to brushes.fromhex at run time.
 */
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [TypeName("colour_rgb")]
    [BlockDescription(
     description: "Create a color with the specified amount of red, green, and blue. All values must be from 0 to 254.",
     output: "Brush",
     parameters: "RED: Number (0-254), GREEN: Number (0-254), BLUE: Number (0-254)",
     example: "<block type=\"pb_set_screen_control_property\" data=\"Screen1~myrect~_General_BackgroundColor~background~Brush~\">" +
                   "<value name=\"VALUE\">" +
                       "<block type=\"colour_rgb\">" +
                           "<value name=\"RED\">" +
                               "<block type=\"math_number\">" +
                                   "<field name=\"NUM\">255</field>" +
                               "</block>" +
                           "</value>" +
                           "<value name=\"GREEN\">" +
                               "<block type=\"math_number\">" +
                                   "<field name=\"NUM\">0</field>" +
                               "</block>" +
                           "</value>" +
                           "<value name=\"BLUE\">" +
                               "<block type=\"math_number\">" +
                                   "<field name=\"NUM\">0</field>" +
                               "</block>" +
                           "</value>" +
                       "</block>" +
                   "</value>" +
               "</block>"


  )]
    class ColourRgbBlock : Block
    {
        public ColourRgbBlock(Workspace workspace, string typeName, string id)
               : base(workspace, typeName, id)
        {
            AppendValueInput("RED")
                .SetCheck("Number")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_ColourWithRed"));
                
              
            AppendValueInput("GREEN")
                .SetCheck("Number")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_Green"));


            AppendValueInput("BLUE")
                .SetCheck("Number")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_Blue"));

            SetColour(Constants.BlocksHueBrushControl);

            SetOutput(true, "Brush");

            SetToolTip(Loc("_General_CreateAColourWithTheSpecifiedAmountOfRed_Green_AndBlue_AllVa"));
        }

        public override CodeInfo GenerateCode()
        {
            // Each channel is requested with Order.Atomic. When ValueToCode returns null the
            // channel falls back to 0, so if all three return null the colour is #000000.
            string red = Blockx.Lua.ValueToCode(this, "RED", Order.Atomic) ?? "0";
            string green = Blockx.Lua.ValueToCode(this, "GREEN", Order.Atomic)  ?? "0";
            string blue = Blockx.Lua.ValueToCode(this, "BLUE", Order.Atomic) ?? "0";

            // %02x writes each channel as two lowercase hex digits. For example, 255, 0, 0 gives
            // '#ff0000' and 10, 128, 0 gives '#0a8000'. Values from 0 to 255 each take exactly two
            // digits, which keeps the string at six.
            string code =     
                $"brushes.fromhex(string.format('#%02x%02x%02x', {red}, {green}, {blue}))";

            return (code, Order.Atomic);
        }

    }
}
