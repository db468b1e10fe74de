/*
 * Builds a value block that reads one of several properties of a fixed control, with the property
 * picked from a dropdown. The constructor splits the block data into screen, control, display
 * names, Lua property names, output type and an optional template control. It then derives
 * upper-case option values from the Lua names. GenerateCode maps the selected option value back to
 * its Lua name by position. When a template control is set, it indexes into that control with the
 * connected INDEX value.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control_propertyarray")]
    [BlockDescription(
         Description = "Retrieves the value of the selected property of the specified control on the specified screen.",
         Outputs = "Unknown",
         Block_I = "INDEX:dynamic")]
    class PBGetScreenControlPropertyArrayBlock : Block
    {
        #region - Member -

        private string _screen;
        private string _control;
        /// <summary>
        /// _properties, _values and _luaProperties run in parallel. Entry i is the display name,
        /// the dropdown value and the Lua name of the same property.
        /// </summary>
        private string[] _properties;
        private string[] _values;
        private string[] _luaProperties;
        /// <summary>
        /// When non-empty, the generated path goes through this template control, using a numeric
        /// index, before reaching the control.
        /// </summary>
        private string _templateControl;

        #endregion

        #region - Constructor -
        /// <summary>
        /// Creates a new instance of the PBGetScreenControlPropertyArrayBlock.
        /// </summary>
        /// <param name="workspace">The workspace the block is put in.</param>
        /// <param name="typeName">The name of the block type.</param>
        /// <param name="id">The id of the block.</param>
        /// <param name="data">Data of the block containing the name of the screen
        ///                     and the name of the control.</param>
        public PBGetScreenControlPropertyArrayBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The six parts, in order, are: screen, control, #-joined display names, #-joined Lua
            // names, output type and template control.
            var (scr, ctrl, prop, lprop, output, tCtrl) =
                DataHelper.SplitData<string, string, string, string, string, string>(data);

            _screen = scr;
            _control = ctrl;
            // RemoveEmptyEntries drops empty pieces, so "text##visible" gives two entries.
            _properties = prop.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            _luaProperties = lprop.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

            _templateControl = tCtrl;

            // Example: the Lua names text and visible become the option values TEXT and VISIBLE.
            _values = new string[_luaProperties.Length];
            for (int i = 0; i < _luaProperties.Length; i++)
            {
                _values[i] = _luaProperties[i]?.ToUpperInvariant() ?? string.Empty;
            }

            Input input;
            // A template control needs an index, so the block gets a Number-checked INDEX input.
            // Otherwise a dummy input holds the labels.
            if (!_templateControl.IsNullOrEmpty())
            {
                input = AppendValueInput("INDEX")
                .SetCheck("Number");
            }
            else
            {
                input = AppendDummyInput();
            }

            // The dropdown labels are the localised display names, and its values are the
            // upper-cased Lua names.
            input
            .AppendField(Loc("_General_Get_1"))
            .AppendFieldDropdown(OptionList.CreateFrom(LocArray(_properties), _values), "PROPERTY")
            .AppendField(Loc("_General_Of"))
            .AppendField(ctrl)
            .AppendField(Loc("_General_In"))
            .AppendField(scr);

            if (!tCtrl.IsNullOrEmpty())
            {
                input.AppendField(Loc("_General_AtIndex"));
            }


            #region Initialize UI

            // Color
            SetColour(Constants.BlocksHueControls); //Control standard color

            // The output type comes from the data instead of being fixed.
            SetOutput(true, output);

            #endregion

            // Initialize Tooltip
            SetToolTip(Loc("_General_GetsTheSelectedPropertyValueOfTheSpecifiedControlInTheSpecif"));
        }

        #endregion

        #region Implementation of Block abstract functions

        /// <summary>
        /// Generates the corresponding Lua code to the block.
        /// </summary>
        /// <returns>Returns the generated Lua code.</returns>
        public override CodeInfo GenerateCode()
        {
            string property = (string)GetFieldValue("PROPERTY");
            string luaProperty = null;

            // The loop does not stop at a match. If two Lua names upper-case to the same value,
            // the later one wins.
            for (int i = 0; i < _properties.Length; i++)
            {
                if (_values[i] == property)
                {
                    luaProperty = _luaProperties[i];
                }
            }
            if (!_templateControl.IsNullOrEmpty())
            {
                // Example: with screen S, template Rows, control C and INDEX code i, the result is
                // screens['S'].Rows[i].C.text when the TEXT option is selected.
                string index = Blockx.Lua.ValueToCode(this, "INDEX", Order.Atomic);
                return ($"screens['{_screen}'].{_templateControl}[{index}].{_control}.{luaProperty}", 0);
            }

            return ($"screens['{_screen}'].{_control}.{luaProperty}", 0);
        }

        protected override bool ValidateCore()
        {
            // Validation also receives the template control name, which is empty when there is
            // none.
            return ValidationHelper.IsScreenControlValid(_screen, _control, _templateControl);
        }
        #endregion
    }
}
