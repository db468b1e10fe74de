/*
 * Builds a value block that reads one fixed property of a fixed control on a screen, optionally
 * inside an indexed template control. The constructor takes all settings from the block data and
 * keeps them in fields; GenerateCode reads only these fields and the INDEX input. The quick-wrap
 * overrides expose a default wrap action and a list of wrap actions for the context menu. A
 * clicked menu item first has its action ID passed to the base quick-wrap handling, and then the
 * base click handler runs.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control_property", "pb_get_screen_control_property_2")]
    [BlockDescription(
        Description = "Gets the property value of the specified control on the specified screen.",
        Outputs = "Unknown", 
        Block_I = "INDEX:dynamic",
        Xml ="<block type=\"pb_get_screen_control_property\" data=\"ContentENTRY01~txtEntry~_General_Text_1~text~String~TONUMBER~LENGTHOF#TONUMBER~\" />")]
    class PBGetScreenControlPropertyBlock : Block
    {
        #region - Member -
        
        private string _screen;
        private string _control;
        /// <summary>
        /// This Lua property name goes into the generated path. The display name is used only as a
        /// label.
        /// </summary>
        private string _luaProperty;
        /// <summary>
        /// _quickWrapBlock is the single default wrap action ID, and _quickWrapBlocks holds the
        /// #-separated list offered in the context menu.
        /// </summary>
        private string _quickWrapBlock;
        private string[] _quickWrapBlocks;
        private string  _templateControl;

        #endregion

        #region - Constructor -
        /// <summary>
        /// Creates a new instance of the PBGetScreenControlPropertyBlock.
        /// </summary>
        /// <param name="workspace">The workspace the block is put in.</param>
        /// <param name="typeName">The name of the block type.</param>
        /// <param name="id">The id of the block.</param>
        /// <param name="data">Data of the block containing the name of the screen
        ///                     and the name of the control.</param>
        public PBGetScreenControlPropertyBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The sample data has eight ~-separated parts: ContentENTRY01, txtEntry,
            // _General_Text_1, text, String, TONUMBER, LENGTHOF#TONUMBER and an empty template
            // control.
            var (scr, ctrl, prop, lprop, output, quickWrapBlock, quickWrapBlocks, tCtrl) =
                DataHelper.SplitData<string, string, string, string, string, string, string, string>(data);
                    
            _screen = scr;
            _control = ctrl;
            _luaProperty = lprop;
            _quickWrapBlock = quickWrapBlock;
            // The ?. keeps a missing list part null. The sample gives the two actions LENGTHOF and
            // TONUMBER.
            _quickWrapBlocks = quickWrapBlocks?.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            _templateControl = tCtrl;
            
            Input input;
            // Only a template control brings a Number-checked INDEX input.
            if (!_templateControl.IsNullOrEmpty())
            {
                input = AppendValueInput("INDEX")
                .SetCheck("Number");
            }
            else
            {
                input = AppendDummyInput();
            }

            // prop is a localisation key, shown through Loc; ctrl and scr appear as they stand.
            input
            .AppendField(Loc("_General_Get_1"))
            .AppendField(Loc(prop))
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

            // The output type comes from the data; the sample declares String.
            SetOutput(true, output);

            #endregion

            // Initialize Tooltip
            SetToolTip(Loc("_General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree"));
        }
        #endregion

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
                // Example: with template T and INDEX code 2, the sample gives
                // screens['ContentENTRY01'].T[2].txtEntry.text.
                return ($"screens['{_screen}'].{_templateControl}[{index}].{_control}.{_luaProperty}", 0);
            }
            // The sample, which has no template, yields screens['ContentENTRY01'].txtEntry.text.
            return ($"screens['{_screen}'].{_control}.{_luaProperty}", 0);
        }
        
        public override bool HasDefaultQuickWrapBlock()
        {
            // A default wrap exists only when the data named one, as TONUMBER does in the sample.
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
            return ValidationHelper.IsScreenControlValid(_screen, _control,_templateControl);
        }

        /// <summary>
        /// The wrap entries are used only when the list part named at least one action.
        /// </summary>
        protected override bool UseWrappingBlockOptionsForContextMenu() => _quickWrapBlocks != null && _quickWrapBlocks.Length > 0;

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            // Adds this block's quick-wrap actions to the options that the base class supplies.
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(), _quickWrapBlocks);
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var actionID = GetContextMenuActionID(sender);
            // The quick-wrap handling runs first, and the base handler still receives the click
            // afterwards.
            HandleDefaultQuickWrapActionID(actionID);
            base.OnContextMenuItemClicked(sender, e);
        }
        #endregion
    }
}
