
/*
 * Defines a brush-valued block with a colour picker field and converts the picked value into Lua
 * brush code.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_colour_picker", "colour_picker")]
    [BlockDescription("Selects a color", "Brush", "COLOUR",
        "<block type=\"pb_colour_picker\"><field name=\"COLOUR\">#FFFFC400</field></block>")]
    class PBColourPickerBlock : Block
    {
        public PBColourPickerBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            var fieldColour = new FieldColour();

            AppendDummyInput()
                .AppendField(fieldColour, "COLOUR");

            SetColour(Constants.BlocksHueBrushControl);
            SetOutput(true, DataType.Brush);
            SetToolTip(Loc("SnippetsCollection_GetColorFromPicker"));
        }

        public override CodeInfo GenerateCode()
        {
            string testValue = (string)GetFieldValue("COLOUR");
            // A hex value such as #FFFFC400 becomes brushes.fromhex('#FFFFC400'). Any other value
            // is treated as a colour name and lowercased, so Red becomes brushes.red.
            if (testValue != null && testValue.StartsWith("#"))
            {
                return ($"brushes.fromhex('{testValue}')", Order.Atomic);
            }
            else
                return ($"brushes.{testValue.ToLowerInvariant()}", Order.Atomic);
        }
    }
}
