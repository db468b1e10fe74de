/*
 * Reporter block returning the pressed key of a key event as a String, by converting `e.key`
 * inside the generated Lua.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_event_pressedkey")]
    [BlockDescription("Return parameter pressed key.", "String", "-", "<block type=\"controls_if\"><value name=\"IF0\"><block type=\"logic_compare\" inputsInline=\"True\"><value name=\"A\"><block type=\"pb_get_event_pressedkey\" /></value><field name=\"OP\">EQ</field><value name=\"B\"><block type=\"text\"><field name=\"TEXT\" xml:space=\"preserve\">A</field></block></value></block></value><statement name=\"DO0\"><block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"text\"><field name=\"TEXT\" xml:space=\"preserve\">A pressed</field></block></value></block></statement></block>", "Only available in KeyPressed Event")]
    public class PBGetEventKeyPressedKeyBlock : Block
    {
        public PBGetEventKeyPressedKeyBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendField(Loc("_General_PressedKey"));
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnParameterPressedKey_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The conversion through keytostring happens when the Lua script runs; this block only
            // emits the call text.
            return ("keytostring(e.key)", Order.None);
        }
    }
}
