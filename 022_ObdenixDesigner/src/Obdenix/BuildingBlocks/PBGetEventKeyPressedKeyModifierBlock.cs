/*
 * Boolean block that tests whether a chosen modifier occurs in the string form of the key event's
 * `e.modifier`, with the modifier picked from a fixed dropdown.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_event_pressedkeymodifier")]
    [BlockDescription("Check if the specified modifier is pressed while a key was pressed.", "Boolean", "KEY: (Alt | Shift | Contro)", "<block type=\"controls_if\"><value name=\"IF0\"><block type=\"logic_operation\" inputsInline=\"True\"><value name=\"A\"><block type=\"logic_compare\" inputsInline=\"True\"><value name=\"A\"><block type=\"pb_get_event_pressedkey\" /></value><field name=\"OP\">EQ</field><value name=\"B\"><block type=\"text\"><field name=\"TEXT\" xml:space=\"preserve\">A</field></block></value></block></value><field name=\"OP\">AND</field><value name=\"B\"><block type=\"pb_get_event_pressedkeymodifier\"><field name=\"KEY\">Shift</field></block></value></block></value><statement name=\"DO0\"><block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"text\"><field name=\"TEXT\" xml:space=\"preserve\">A and Shift pressed</field></block></value></block></statement></block>", "Only available in KeyPressed Event")]
    public class PBGetEventKeyPressedKeyModifierBlock : Block
    {
        public PBGetEventKeyPressedKeyModifierBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The three options use the same text for display and value. Data supplies the
            // initially selected value of the KEY dropdown.
            var optionList = new OptionList
            {
                { "Shift", "Shift"},
                { "Control", "Control"},
                { "Alt", "Alt"}
            };

            AppendDummyInput()
                .AppendField(Loc("Block_IsModifier"))
                .AppendFieldDropdown(optionList, data, "KEY")
                .AppendField(Loc("Block_pressed"));

            SetColour(Constants.BlocksHueLogic);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("Block_CheckIfTheSpecifiedModifierIsPressed"));
        }

        public override CodeInfo GenerateCode()
        {
            var key = this.GetFieldValue("KEY");
            // For Shift this emits string.contains(modifiertostring(e.modifier), 'Shift'), a
            // substring test that is true whenever the name occurs anywhere in that text, whatever
            // other modifiers are also present.
            return ($"string.contains(modifiertostring(e.modifier), '{key}')", Order.None);
        }
    }
}
