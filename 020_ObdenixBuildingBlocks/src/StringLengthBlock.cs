/*
 * Builds the block that returns the number of characters in a text, emitted as a single string.len
 * call.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for get length of text
    /// </summary>
    [BlockDescription(Description = "Number of characters in `VALUE`.",
        ReturnType = "Number",
        InputType = "VALUE:String",
        XmlExample = @"<block type=""text_length"">
  <value name=""VALUE"">
    <block type=""pb_get_variable"">
      <field name=""VAR"">BaseText</field>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_length")]
    public class StringLengthBlock : Block
    {
        public StringLengthBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_LengthOf));

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Number");
            SetToolTip(Loc(Localization.Keys._General_ReturnsTheNumberOfLetters_includingSpaces_InTheProvidedText_));
        }

        public override CodeInfo GenerateCode()
        {
            // The input is requested at unary precedence, and an unconnected input becomes '', so
            // the call yields 0.
            var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Unary) ?? "''";
            // The result is reported at unary precedence, e.g. string.len(BaseText).
            return ("string.len(" + value + ")", Order.Unary);
        }
    }
}
