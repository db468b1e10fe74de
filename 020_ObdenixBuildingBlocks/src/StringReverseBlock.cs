/*
 * Builds the block that reverses the characters of a text by emitting a Lua string.reverse call on
 * its one input.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for reverse text
    /// </summary>
    [BlockDescription(Description = "Reverses the character sequence.",
        ReturnType = "String",
        InputType = "TEXT:String",
        XmlExample = @"<block type=""pb_log_text"">
  <value name=""VALUE"">
    <block type=""text_2"">
      <field name=""TEXT"">This is CBA: </field>
      <value name=""VALUE"">
        <block type=""text_reverse"" inputsInline=""True"">
          <value name=""TEXT"">
            <block type=""text_2"">
              <field name=""TEXT"">ABC</field>
            </block>
          </value>
        </block>
      </value>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_reverse")]
    public class StringReverseBlock : Block
    {
        public StringReverseBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The single TEXT input is type-checked as String; the "reverse" label sits in front
            // of it.
            AppendValueInput("TEXT")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_Reverse));

            SetInputsInline(true);
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc(Localization.Keys._General_ReversesTheOrderOfTheCharactersInTheText_));
        }

        public override CodeInfo GenerateCode()
        {
            // An unconnected input becomes '', giving string.reverse(''). The description's
            // example turns 'ABC' into 'CBA'.
            string value = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            return ("string.reverse(" + value + ")", Order.High);
        }
    }
}
