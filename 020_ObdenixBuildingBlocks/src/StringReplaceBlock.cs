/*
 * Builds the block that replaces every occurrence of one text with another and emits a single Lua
 * call. The visible order is FROM, TO, then TEXT. The generated call puts TEXT first, then FROM,
 * then TO.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for replace text
    /// </summary>
    [BlockDescription(Description = "Replaces `FROM` in `TEXT` with `TO`.",
        ReturnType = "String",
        InputType = "FROM:String; TO:String; TEXT:String",
        XmlExample = @"<block type=""text_replace"">
  <value name=""FROM"">
    <block type=""text_2"">
      <field name=""TEXT""> </field>
    </block>
  </value>
  <value name=""TO"">
    <block type=""text_2"">
      <field name=""TEXT"" />
    </block>
  </value>
  <value name=""TEXT"">
    <block type=""text_changeCase"">
      <field name=""CASE"">LOWERCASE</field>
      <value name=""VALUE"">
        <block type=""pb_get_variable"">
          <field name=""VAR"">SearchInput</field>
        </block>
      </value>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_replace")]
    public class StringReplaceBlock : Block
    {
        public StringReplaceBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The input names FROM, TO and TEXT are the keys GenerateCode reads; all three accept
            // only String values.
            AppendValueInput("FROM")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_Replace_1));
            AppendValueInput("TO")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_With));
            AppendValueInput("TEXT")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_In));

            SetInputsInline(true);
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc(Localization.Keys._General_ReplaceAllOccurancesOfSomeTextWithinSomeOtherText_));
        }

        public override CodeInfo GenerateCode()
        {
            // Unconnected inputs become '', so an empty FROM or TO is passed as an empty string
            // rather than left out.
            string text = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            string pattern = Blockx.Lua.ValueToCode(this, "FROM", Order.None) ?? "''";
            string replace = Blockx.Lua.ValueToCode(this, "TO", Order.None) ?? "''";

            // Argument order differs from the on-screen order. The description's example,
            // replacing ' ' with '' in the lowercased SearchInput, gives
            // string.replace(<lowercased SearchInput>, ' ', '').
            return ($"string.replace({text}, {pattern}, {replace})", Order.High);
        }
    }
}
