/*
 * Defines a block with a colour field whose value becomes a Lua brush expression. GenerateCode
 * turns a value starting with "#" into a brushes.fromhex call, and any other value into a
 * lowercased member of brushes.
 */
using System;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [TypeName("colour_picker")]
    [BlockDescription(
      description: "Choose a color from a HTML color Code.",
      output: "Brush",
      parameters: "COLOUR: HTML Color Code",
      example: "<block type=\"pb_set_screen_control_property\" data=\"Screen1~myrect~_General_BackgroundColor~background~Brush~\">" +
                   "<value name=\"VALUE\">" +
                   "<block type=\"pb_colour_picker\">" +
                       "<field name=\"COLOUR\">#ff0000</field>" +
                   "</block>" +
               "</value>" +
               "</block>"


    )]
    class ColourPickerBlock : Block
    {
        public ColourPickerBlock(Workspace workspace, string typeName, string id)
          : base(workspace, typeName, id)
        {
            var input = AppendDummyInput(null);

            input.AppendFieldColour("COLOUR");

            SetColour(Constants.BlocksHueBrushControl);

            SetOutput(true, "Brush");

            SetToolTip(Loc("SnippetsCollection_GetColorFromPicker"));
        }

        public override CodeInfo GenerateCode()
        {
            string ColourPicker = (string)GetFieldValue("COLOUR");

            // Example: "#ff0000" yields brushes.fromhex('#ff0000'), and "Red" yields brushes.red.
            // A null value fails this test and reaches the else branch, where ?. yields null and
            // the concatenation gives just "brushes.".
            if (ColourPicker != null && ColourPicker.StartsWith("#"))
            {
                ColourPicker = "brushes." +
                           "fromhex('" + ColourPicker + "')";
                return (ColourPicker, Order.Atomic);
            }
            else
            {
                ColourPicker = "brushes." +
                       ColourPicker?.ToLowerInvariant();
                return (ColourPicker, Order.Atomic);
            }                           
        }
    }
}
