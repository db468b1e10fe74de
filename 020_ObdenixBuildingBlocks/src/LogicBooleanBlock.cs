/*
 * Defines a Boolean constant block with a TRUE/FALSE dropdown that generates the literal true or
 * false. It also offers the QuickWrapToString quick-wrap action, both as the default quick wrap
 * and as a context-menu entry. Clicks on that entry are handled here before the base class sees
 * them.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [TypeName("logic_boolean")]
    [BlockDescription("Constant `true` or `false`.",
        "Boolean",
        "BOOL:Enum",
        "<block type=\"logic_boolean\"><field name=\"BOOL\">FALSE</field></block>")]
    public class LogicBooleanBlock : Block
    {
        public LogicBooleanBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendFieldDropdown(new OptionList
                {
                    { Loc("LogicBooleanBlock_TRUE"), "TRUE" },
                    { Loc("LogicBooleanBlock_FALSE"), "FALSE" }
                }, "BOOL");
            SetColour(Constants.BlocksHueLogic);
            SetInputsInline(false);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ReturnsEitherTrueOrFalse_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Only the stored value TRUE yields true; any other value, including FALSE, yields
            // false.
            string code = (string)GetFieldValue("BOOL") == "TRUE" ? "true" : "false";
            // The bare literal is reported at atomic precedence.
            return (code, Order.Atomic);
        }

        public override bool HasDefaultQuickWrapBlock()
        {
            return true;
        }

        public override string GetDefaultQuickWrapTooltip()
        {
            return GetTooltipForQuickWrapActionID(QuickWrapToString);
        }

        public override string GetDefaultQuickWrapBlockXml()
        {
            return GetWrapXmlForQuickWrapActionID(QuickWrapToString);
        }

        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        /// <summary>
        /// Extends the base class's wrapping options with the QuickWrapToString action.
        /// </summary>
        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(),
                QuickWrapToString);
        }

        /// <summary>
        /// The clicked item's action ID goes to the quick-wrap handler first, then the base class
        /// still processes the click.
        /// </summary>
        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            string actionID = GetContextMenuActionID(sender);
            HandleDefaultQuickWrapActionID(actionID);
            base.OnContextMenuItemClicked(sender, e);
        }
    }
}
