/*
 * Defines a statement block that emits a Lua assignment setting one fixed property of a named
 * screen control. The data either carries a list of allowed values after a ":valueListMock"
 * marker, in which case VALUE is a dropdown of those values, or carries no list, in which case
 * VALUE is a typed value input. _isListValue records which form was built, and GenerateCode
 * branches on it. It quotes a dropdown choice as a Lua string, or uses the connected code or a
 * per-type default. An INDEX input is added for controls inside a template.
 */
namespace Obdenix.BuildingBlocks
{
    using System;

    [TypeName("pb_set_screen_control_property", new string[] { "pb_set_screen_control_property_2" })]
    [BlockDescription("TBD")]
    class PBSetScreenControlPropertyBlock : Block
    {
        private string _screen;
        private string _control;
        private string _luaProperty;
        private string _checkType;
        private string _templateControl;
        // True when data carried an allowed-value list; GenerateCode uses it to decide whether
        // VALUE is a field or an input.
        private bool _isListValue;

        public PBSetScreenControlPropertyBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Exactly one ":valueListMock" marker gives two pieces: the six-part descriptor before
            // it and the '~'-separated values after it. No marker, or more than one, gives another
            // length, and the else branch parses the whole string.
            var splitbyListValues = data.Split(":valueListMock");

            if (splitbyListValues.Length == 2)
            {
                var parts = splitbyListValues[0].SplitData<string, string, string, string, string, string>();
                var screen = parts.part1;
                var control = parts.part2;
                var property = parts.part3;
                var luaProperty = parts.part4;
                var checkType = parts.part5;
                var templateControl = parts.part6;

                _screen = screen;
                _control = control;
                _luaProperty = luaProperty;
                _checkType = checkType;
                _templateControl = templateControl;

                // Example: "Left~Center~Right" becomes a dropdown with three entries.
                var values = splitbyListValues[1].Split('~');

                // Here VALUE is a dropdown field, not a value input, so GenerateCode must read it
                // with GetFieldValue rather than ValueToCode.
                AppendDummyInput().AppendField(Loc("_General_Set2")).AppendField(Loc(property)).AppendField(Loc("_General_Of")).AppendField(control).AppendField(Loc("_General_In")).AppendField(screen).AppendField(Loc("_General_To")).AppendField(new FieldDropdown(values), "VALUE");
                if (!templateControl.IsNullOrEmpty())
                {
                    AppendValueInput("INDEX").SetCheck("Number").AppendField(Loc("_General_AtIndex"));
                }

                _isListValue = true;
            }
            else
            {
                _isListValue = false;
                var parts = data.SplitData<string, string, string, string, string, string>();
                var screen = parts.part1;
                var control = parts.part2;
                var property = parts.part3;
                var luaProperty = parts.part4;
                var checkType = parts.part5;
                var templateControl = parts.part6;

                _screen = screen;
                _control = control;
                _luaProperty = luaProperty;
                _checkType = checkType;
                _templateControl = templateControl;

                // Plain form: VALUE is a value input restricted to the check type from the data.
                AppendValueInput("VALUE").SetCheck(checkType).AppendField(Loc("_General_Set2")).AppendField(Loc(property)).AppendField(Loc("_General_Of")).AppendField(control).AppendField(Loc("_General_In")).AppendField(screen).AppendField(Loc("_General_To"));
                if (!templateControl.IsNullOrEmpty())
                {
                    AppendValueInput("INDEX").SetCheck("Number").AppendField(Loc("_General_AtIndex"));
                }
            }

            SetColour(Constants.BlocksHueControls);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree"));
        }

        public override CodeInfo GenerateCode()
        {
            // A list choice is always written inside single quotes, so the property receives a Lua
            // string whatever the control's type.
            if (_isListValue)
            {
                string value = GetFieldValue<string>("VALUE");

                if (!_templateControl.IsNullOrEmpty())
                {
                    var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.None);
                    // Example: screen "S", template "Rows", INDEX code 1, control "Btn", Lua
                    // property "align" and choice "Left" give screens['S'].Rows[1].Btn.align =
                    // 'Left'.
                    return $"screens['{_screen}'].{_templateControl}[{index}].{_control}.{_luaProperty} = '{value}'\n";
                }
                else
                {
                    return $"screens['{_screen}'].{_control}.{_luaProperty} = '{value}'\n";
                }
            }
            else
            {

                var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None);
                // No connected VALUE gives '' for String, 0 for Number, false for Boolean; any
                // other check type returns a Lua comment line instead of an assignment.
                if (value == null)
                {
                    if (_checkType == "String")
                    {
                        value = "''";
                    }
                    else if (_checkType == "Number")
                    {
                        value = "0";
                    }
                    else if (_checkType == "Boolean")
                    {
                        value = "false";
                    }
                    else
                    {
                        return "-- !!! Please connect the Set Control Property block first before code can be generated !!!\n";
                    }
                }

                if (!_templateControl.IsNullOrEmpty())
                {
                    var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.None);
                    return $"screens['{_screen}'].{_templateControl}[{index}].{_control}.{_luaProperty} = {value}\n";
                }
                else
                {
                    // Without a template the control is addressed directly on the screen, e.g.
                    // screens['S'].Btn.text = 'Go'.
                    return $"screens['{_screen}'].{_control}.{_luaProperty} = {value}\n";
                }
            }
        }

        // Validity is handed to ValidationHelper with the screen, control and template names read
        // from the data.
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsScreenControlValid(_screen, _control, _templateControl);
        }
    }
}
