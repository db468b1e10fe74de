/*
 * Defines a block with no inputs whose Lua code builds a new random brush each time it runs.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("colour_random")]
    [BlockDescription(
       description: "Creates a random color.",
       output: "Brush",
       parameters: "—",
       example: "<block type=\"pb_set_screen_control_property\" id=\"06089872758c487f8895725d9610c54d\" data=\"Screen1~mybutton~_General_BackgroundColor~background~Brush~\" x=\"10\" y=\"10\">" +
                "<value name=\"VALUE\">" +
                "<block type=\"colour_random\" id=\"e41f551bd8ff45bba728e2972911cae9\" />" +
                "</value>" +
                "</block>"

              )]
    class ColourRandomBlock : Block
    {
        public ColourRandomBlock(Workspace workspace, string typeName, string id)
                 : base(workspace, typeName, id)
        {
            AppendDummyInput(null)
                .AppendField(Loc("_General_RandomColour"));

            SetColour(Constants.BlocksHueBrushControl);

            SetOutput(true, "Brush");
            SetToolTip(Loc("_General_ChooseAColourAtRandom_"));
        }

        public override CodeInfo GenerateCode()
        {
            // math.random(0, 2^24 - 1) picks an integer from 0 to 16777215, which %06x pads to
            // exactly six hex digits. For example, 255 becomes #0000ff, so the text passed on is
            // always "#" followed by six digits.
            string ColourPicker =       
                "brushes." +
                  "fromhex(string.format('#%06x', math.random(0, 2^24 - 1)))";

            return (ColourPicker, Order.Atomic);
        }

    }
}
