/*
 * Builds the Boolean block that tests whether a text has no characters. It compares the Lua length
 * of VALUE with zero.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for check if text is empty
    /// </summary>
    [BlockDescription(Description = "`true` if `VALUE` is empty.",
        ReturnType = "Boolean",
        InputType = "VALUE:String",
        XmlExample = "<block type=\"pb_log_text\">\n" +
        "    <value name=\"VALUE\">\n" +
        "        <block type=\"text_2\">\n" +
        "            <field name=\"TEXT\">This is true: </field>\n" +
        "            <value name=\"VALUE\">\n" +
        "                <block type=\"text_convert\">\n" +
        "                    <value name=\"VALUE\">\n" +
        "                        <block type=\"text_isEmpty\" />\n" +
        "                    </value>\n" +
        "                </block>\n" +
        "            </value>\n" +
        "        </block>\n" +
        "    </value>\n" +
        "</block>"
        )]
    [TypeName("text_isEmpty")]
    public class StringIsEmptyBlock : Block
    {
        public StringIsEmptyBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The value input is type-checked as String; the "is empty" label follows it on a
            // separate dummy input.
            AppendValueInput("VALUE")
                .SetCheck("String");

            AppendDummyInput()
                .AppendField(Loc(Localization.Keys._General_IsEmpty));

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Boolean");
            SetToolTip(Loc(Localization.Keys._General_ReturnsTrueIfTheProvidedTextIsEmpty_));
        }

        public override CodeInfo GenerateCode()
        {
            // VALUE is requested at unary precedence because it becomes the argument of
            // string.len. An unconnected input becomes '', so the block then yields true.
            var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Unary) ?? "''";
            // The result is a == comparison, so it is reported at relational precedence, e.g.
            // string.len(name) == 0.
            return ($"string.len({value}) == 0", Order.Relational);
        }
    }
}
