/*
 * Defines a statement block that emits a Lua runtime call to change the active screen: previous,
 * next, last shown, or a screen picked by title. The INDEX dropdown holds the mode, and a SCREEN
 * dropdown of screen titles exists only while the mode is TITLE. UpdateFields adds or removes that
 * field both at construction and on every INDEX change, and the change handler also raises a
 * custom block-changed event.
 */
namespace Obdenix.BuildingBlocks
{
    using System.Windows.Controls.Primitives;

    [TypeName("pb_show_screen", new string[] { })]
    [BlockDescription("Changes the current active screen",
        "Statement",
        "INDEX: ENUMN(PREVIOUS|NEXT|LAST|TITLE), SCREEN: ENUM (Just for INDEX Title)",
        "<block type=\"controls_ifelse_growable\" ELSEIFS=\"0\"> <value name=\"IF0\"> <block type=\"pb_get_variable\"> <field name=\"VAR\">TitleSelected</field> </block> </value> <statement name=\"DO0\"> <block type=\"pb_show_screen\"> <field name=\"INDEX\">LAST</field> </block> </statement> <statement name=\"ELSE\"> <block type=\"pb_show_screen\"> <field name=\"INDEX\">TITLE</field> <field name=\"SCREEN\">Screen1</field> </block> </statement></block>")]
    public class PBShowScreenBlock : Block
    {
        public PBShowScreenBlock(
            Workspace workspace,
            string typeName,
            string id,
            string data)
            : base(workspace, typeName, id, data)
        {
            OptionList indexList = new OptionList();
            indexList.Add(Loc("_General_ScreenPrevious"), "PREVIOUS");
            indexList.Add(Loc("_General_ScreenLastShown"), "LAST");
            indexList.Add(Loc("_General_ScreenNext"), "NEXT");
            indexList.Add(Loc("_General_ScreenWithTitle"), "TITLE");
            // The block's data is passed as the dropdown's value, and the constructor later passes
            // the same value to UpdateFields.
            FieldDropdown indexField = new FieldDropdown(indexList, data);
            indexField.Control.SelectionChanged += OnIndexFieldSelectionChanged;

            AppendDummyInput("VALUE")
                .AppendField(Loc("_General_ShowScreen"))
                .AppendField(indexField, "INDEX");
            // raiseEvent is false here, so building the block adds the SCREEN field for TITLE
            // without sending a change event.
            UpdateFields(data, false);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_SwitchesToTheSpecifiedScreen_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Any INDEX other than PREVIOUS, NEXT or LAST falls through to the title branch, which
            // reads SCREEN. Example: SCREEN "Screen1" gives runtime.showscreen('Screen1').
            string index = GetFieldValue<string>("INDEX");
            if (index == "PREVIOUS")
            {
                return "runtime.showpreviousscreen();\n";
            }
            else if (index == "NEXT")
            {
                return "runtime.shownextscreen();\n";
            }
            else if (index == "LAST")
            {
                return "runtime.showlastshownscreen();\n";
            }
            else
            {
                string screen = GetFieldValue<string>("SCREEN");
                return "runtime.showscreen('" + screen + "')\n";
            }
        }

        // With no SCREEN field the value is null and the block counts as valid; only a present
        // screen title is checked.
        protected override bool ValidateCore()
        {
            string screenName = GetFieldValue<string>("SCREEN");
            return screenName == null || ValidationHelper.IsScreenValid(screenName);
        }

        // Leaving TITLE removes the SCREEN field, so the block is marked valid again, because no
        // screen remains to check.
        private void OnIndexFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string index = GetFieldValue<string>("INDEX");
            if (index != "TITLE")
            {
                SetIsValid(true);
            }

            UpdateFields(index, true);
        }
        // For TITLE, appends a dropdown of the current screen titles; for any other mode, removes
        // SCREEN. When raiseEvent is set, it reports through a custom event whether the field was
        // inserted.
        private void UpdateFields(string index, bool raiseEvent)
        {
            var valueInput = GetInput("VALUE");
            if (valueInput != null)
            {
                bool insertCustom = false;

                if (index == "TITLE")
                {
                    insertCustom = true;
                    valueInput.AppendFieldDropdown(ScreenHelper.GetScreenTitles(), "SCREEN");
                }
                else
                {
                    valueInput.RemoveField("SCREEN");
                }

                if (raiseEvent)
                {
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBGetScreenControlCustomEventInfo(insertCustom));
                }

            }
        }
    }
}
