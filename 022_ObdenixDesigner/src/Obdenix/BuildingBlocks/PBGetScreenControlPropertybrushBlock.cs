/*
 * Builds a String value block that reads a brush property of a fixed control and converts it with
 * brushes.tostring in the generated Lua. Like the plain property block, the constructor stores the
 * screen, control, Lua property, quick-wrap settings and optional template control from the block
 * data. GenerateCode builds the property path from these fields, and the quick-wrap overrides
 * supply the default action and the context menu. Unlike that block, its data carries no output
 * type, because the output is set to String.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control_propertybrush", "pb_get_screen_control_propertybrush_2")]
    [BlockDescription(
        Description = "Gets the property value of the specified control on the specified screen.",
        Outputs = "String",
        Block_I = "INDEX:dynamic")]
    class PBGetScreenControlPropertyBrushBlock : Block
    {
        #region - Member -

        private string _screen;
        private string _control;
        private string _luaProperty;
        private string _quickWrapBlock;
        private string[] _quickWrapBlocks;
        private string _templateControl;

        #endregion

        #region - Constructor -

        /// <summary>
        /// Creates a new instance of the PBGetScreenControlPropertyBrushBlock.
        /// </summary>
        /// <param name="workspace">The workspace the block is put in.</param>
        /// <param name="typeName">The name of the block type.</param>
        /// <param name="id">The id of the block.</param>
        /// <param name="data">Data of the block containing the name of the screen
        ///                     and the name of the control.</param>
        public PBGetScreenControlPropertyBrushBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The seven parts, in order, are: screen, control, display key, Lua property, default
            // wrap action, #-joined wrap actions and template control. There is no output-type
            // part.
            var (scr, ctrl, prop, lprop, quickWrapBlock, quickWrapBlocks, tCtrl) =
                DataHelper.SplitData<string, string, string, string, string, string, string>(data);

            _screen = scr;
            _control = ctrl;
            _luaProperty = lprop;
            _quickWrapBlock = quickWrapBlock;
            // A missing list part stays null, which turns off the context-menu wrap entries.
            _quickWrapBlocks = quickWrapBlocks?.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            _templateControl = tCtrl;


            Input input;
            // A template control adds a Number-checked INDEX input, so that GenerateCode can index
            // into it.
            if (!_templateControl.IsNullOrEmpty())
            {
                input = AppendValueInput("INDEX")
                .SetCheck("Number");
            }
            else
            {
                input = AppendDummyInput();
            }

            input
            .AppendField(Loc("_General_Get_1"))
            .AppendField(Loc(prop))
            .AppendField(Loc("_General_Of"))
            .AppendField(ctrl)
            .AppendField(Loc("_General_In"))
            .AppendField(scr);

            // The index label follows the screen name only when a template control is set.
            if (!tCtrl.IsNullOrEmpty())
            {
                input.AppendField(Loc("_General_AtIndex"));
            }

            #region Initialize UI

            // Color
            SetColour(Constants.BlocksHueControls); //Control standard color

            SetOutput(true, "String");

            #endregion

            // Initialize Tooltip
            SetToolTip(Loc("_General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree"));
        }

        #region Implementation of Block abstract functions
        /// <summary>
        /// Generates the corresponding Lua code to the block.
        /// </summary>
        /// <returns>Returns the generated Lua code.</returns>
        public override CodeInfo GenerateCode()
        {
            if (!_templateControl.IsNullOrEmpty())
            {
                string index = Blockx.Lua.ValueToCode(this, "INDEX", Order.Atomic);
                // Example: with screen S, template T, control C, property background and INDEX
                // code 1, the result is brushes.tostring(screens['S'].T[1].C.background).
                return ("brushes.tostring(" + $"screens['{_screen}'].{_templateControl}[{index}].{_control}.{_luaProperty}" + ")", 0);
            }

            // Without a template, the same settings give
            // brushes.tostring(screens['S'].C.background).
            return ("brushes.tostring(" + $"screens['{_screen}'].{_control}.{_luaProperty}" + ")", 0);
        }
        
        public override bool HasDefaultQuickWrapBlock()
        {
            // True only when the data named a default wrap action.
            return _quickWrapBlock.IsNotNullOrEmpty();
        }

        public override string GetDefaultQuickWrapTooltip()
        {
            return GetTooltipForQuickWrapActionID(_quickWrapBlock);
        }

        public override string GetDefaultQuickWrapBlockXml()
        {
            return GetWrapXmlForQuickWrapActionID(_quickWrapBlock);
        }

        protected override bool ValidateCore()
        {
            // Validation also receives the template control name, which is empty when there is
            // none.
            return ValidationHelper.IsScreenControlValid(_screen, _control, _templateControl);
        }

        /// <summary>
        /// Wrap entries appear only if at least one action is left after the split.
        /// </summary>
        protected override bool UseWrappingBlockOptionsForContextMenu() => _quickWrapBlocks != null && _quickWrapBlocks.Length > 0;

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(), _quickWrapBlocks);
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var actionID = GetContextMenuActionID(sender);
            // The quick-wrap handling runs before the base click handler, which still runs for
            // every item.
            HandleDefaultQuickWrapActionID(actionID);
            base.OnContextMenuItemClicked(sender, e);
        }
        #endregion
        #endregion
    }
}
