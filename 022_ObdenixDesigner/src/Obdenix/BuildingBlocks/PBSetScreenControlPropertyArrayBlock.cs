/*
 * Defines a statement block that sets one chosen property of a named screen control to a connected
 * value by emitting a Lua assignment. The data holds six parts: screen, control, '#'-separated
 * display property names, matching '#'-separated Lua property names, value check type, and an
 * optional template control. The display names fill the PROPERTY dropdown. GenerateCode maps the
 * chosen display name back to the Lua name at the same position, and when a template control is
 * given, an INDEX input picks which repeated instance is written.
 */
namespace Obdenix.BuildingBlocks
{
    using System;

    [TypeName("pb_set_screen_control_propertyarray", new string[] { })]
    [BlockDescription("Defines the property value of the specified control on the specified screen.",
        "Statement",
        "VALUE:dynamic; INDEX:dynamic; PROPERTY:Enum")]
    class PBSetScreenControlPropertyArrayBlock : Block
    {
        private string _screen;
        private string _control;
        private string _checkType;
        private string[] _properties;
        // Lua names kept parallel to _properties: entry i here is the Lua name for display entry
        // i, so both lists must stay in the same order.
        private string[] _luaProperties;
        private string _templateControl;

        public PBSetScreenControlPropertyArrayBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var parts = data.SplitData<string, string, string, string, string, string>();
            var screen = parts.part1;
            var control = parts.part2;
            var properties = parts.part3;
            var luaProperties = parts.part4;
            var checkType = parts.part5;
            var templateControl = parts.part6;

            _screen = screen;
            _control = control;
            _checkType = checkType;
            // Example: "Text#Visible" becomes ["Text", "Visible"]; empty segments are dropped.
            _properties = properties.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            _luaProperties = luaProperties.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            _templateControl = templateControl;
            for (int i = 0; i < _properties.Length; i++)
            {
                // Each entry is replaced by its localized text, so the later lookup compares the
                // dropdown value against localized names.
                _properties[i] = Loc(_properties[i]);
            }

            AppendValueInput("VALUE").SetCheck(checkType).AppendField(Loc("_General_Set2")).AppendFieldDropdown(LocArray(_properties), "PROPERTY").AppendField(Loc("_General_Of")).AppendField(control).AppendField(Loc("_General_In")).AppendField(screen).AppendField(Loc("_General_To"));
            // An INDEX number input is added only when the control sits inside a template.
            if (!templateControl.IsNullOrEmpty())
            {
                AppendValueInput("INDEX").SetCheck("Number").AppendField(Loc("_General_AtIndex"));
            }

            SetColour(Constants.BlocksHueControls);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree"));
        }

        public override CodeInfo GenerateCode()
        {
            string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None);
            // An unconnected VALUE falls back to a default chosen by check type: '' for String, 0
            // for Number, false for Boolean. Any other type returns a Lua comment line instead of
            // an assignment.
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

            string propertyName = GetFieldValue<string>("PROPERTY");
            string luaName = null;
            // Linear scan over the display names: with no match luaName stays null, and if several
            // entries match, the last one wins.
            for (int i = 0; i < _properties.Length; i++)
            {

                if (_properties[i] == propertyName)
                {
                    luaName = _luaProperties[i];
                }
            }

            if (!_templateControl.IsNullOrEmpty())
            {
                var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.None);
                // Example: screen "S", template "Rows", INDEX code 2, control "Lbl", Lua name
                // "text" and value 'x' give screens['S'].Rows[2].Lbl.text = 'x'.
                return $"screens['{_screen}'].{_templateControl}[{index}].{_control}.{luaName} = {value}\n";
            }
            else
            {
                return $"screens['{_screen}'].{_control}.{luaName} = {value}\n";
            }
        }

        // Validity is handed to ValidationHelper using the screen, control and template control
        // names stored at construction.
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsScreenControlValid(_screen, _control, _templateControl);
        }
    }
}
