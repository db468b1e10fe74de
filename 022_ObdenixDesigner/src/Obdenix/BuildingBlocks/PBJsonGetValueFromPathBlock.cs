/*
 * Defines a value block that produces a Lua call to json.getvaluefrompath, taking JSON text, a
 * path and an optional fallback string. The block also offers a quick-add of a text block and
 * context-menu wrap actions that convert its result to a number.
 */
using System.Windows;
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_json_getvaluefrompath")]
    [BlockDescription("Get value from JSON using the JSON path syntax.",
                        "String",
                        "JSONTEXT:String; JSONPATH:String; JSONETXT:String",
                        "<block type=\"pb_json_getvaluefrompath\"><value name=\"JSONTEXT\"><block type=\"text_join\" ITEMS=\"3\"><value name=\"ADD0\"><block type=\"text_2\"><field name=\"TEXT\">{ data: </field></block></value><value name=\"ADD1\"><block type=\"variables_get\" data=\"jsonContent~String\"><field name=\"VAR\" variabletype=\"String\">jsonContent</field></block></value><value name=\"ADD2\"><block type=\"text_2\"><field name=\"TEXT\">}</field></block></value></block></value><value name=\"JSONPATH\"><block type=\"text_2\"><field name=\"TEXT\">data[0].name</field></block></value><value name=\"JSONETXT\"><block type=\"text_2\"><field name=\"TEXT\">#ERROR#</field></block></value></block>"
    )]

    public class PBJsonGetValueFromPathBlock : Block
    {
        /// <summary>
        /// The block has three String inputs and a String output, so it can only be used inside
        /// expressions.
        /// </summary>
        public PBJsonGetValueFromPathBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            AppendValueInput("JSONTEXT").SetCheck("String").AppendField(Loc("General_GetValueFromJSONText"));
            AppendValueInput("JSONPATH").SetCheck("String").AppendField(Loc("General_UsingJSONPath"));
            AppendValueInput("JSONETXT").SetCheck("String").AppendField(Loc("General_ValueInCaseOfError"));

            SetColour(Constants.BlocksHueBrushControl);
            SetOutput(true, "String");
            SetToolTip(Loc("General_PBJsonGetValueFromPathBlock_Tooltip"));
        }

        public override CodeInfo GenerateCode()
        {
            // All three arguments are generated with Order.High, so each is wrapped as needed
            // before being placed in the call's argument list.
            var jsonTextArg = Lua.ValueToCode(this, "JSONTEXT", Order.High);
            var jsonPathArg = Lua.ValueToCode(this, "JSONPATH", Order.High);
            var jsonErrArg = Lua.ValueToCode(this, "JSONETXT", Order.High);

            // Without both text and path, the expression falls back to an empty Lua string instead
            // of a call with missing arguments.
            if (jsonTextArg.IsNullOrWhiteSpace() || jsonPathArg.IsNullOrWhiteSpace())
            {
                return ("''", Order.Atomic);
            }

            // The fallback argument is optional. Without it a two-argument call is emitted, and
            // with it a three-argument call.
            if (jsonErrArg.IsNullOrWhiteSpace())
            {
                return ($"json.getvaluefrompath({jsonTextArg}, {jsonPathArg})", Order.Atomic);
            }

            return ($"json.getvaluefrompath({jsonTextArg}, {jsonPathArg}, {jsonErrArg})", Order.Atomic);
        }

        /// <summary>
        /// Tells the editor that a default block can be quick-added to this block's connections.
        /// GetDefaultQuickAddTooltip and GetDefaultQuickAddBlock below supply its tooltip and type.
        /// </summary>
        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            // The tooltip text is built from a localized template with "text" as its argument,
            // matching the text_2 block type returned below.
            return Loc("Block_QuickAdd_AddSimple_0_Block", "text");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            // The text_2 block type is returned for every connection, since all three inputs take
            // strings.
            return "text_2";
        }

        /// <summary>
        /// Switches the context menu to the wrapping-block variant, whose options
        /// GetWrappingBlockOptionsForContextMenu supplies.
        /// </summary>
        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        /// <summary>
        /// Adds the standard quick-wrap entries to the base options, configured with
        /// QuickWrapToNumber so the String result can be wrapped into a number.
        /// </summary>
        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            var options = base.GetWrappingBlockOptionsForContextMenu();
            options = CreateDefaultQuickWrapActions(options, QuickWrapToNumber);
            return options;
        }

        /// <summary>
        /// The quick-wrap action is handled first, then base handling runs for the same click.
        /// </summary>
        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var id = GetContextMenuActionID(sender);
            HandleDefaultQuickWrapActionID(id);

            base.OnContextMenuItemClicked(sender, e);
        }
    }
}
