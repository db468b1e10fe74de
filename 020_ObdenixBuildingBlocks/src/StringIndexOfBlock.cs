/*
 * Builds the block that finds the first or last position of one text inside another and emits a
 * single Lua call. The inline row shows the searched text (VALUE), then a FIRST/LAST dropdown
 * named END and the FIND text. GenerateCode picks the Lua function from END and passes VALUE
 * before FIND.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for text indexing
    /// </summary>
    [BlockDescription(Description = "First/last position of `FIND` in `VALUE`.",
        ReturnType = "Number",
        InputType = "VALUE:String; END:Enum; FIND:String",
        XmlExample = @"<block type=""text_indexOf"">
  <value name=""VALUE"">
    <block type=""pb_get_variable"">
      <field name=""VAR"">BaseText</field>
    </block>
  </value>
  <field name=""END"">LAST</field>
  <value name=""FIND"">
    <block type=""text_2"">
      <field name=""TEXT""> </field>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_indexOf")]
    public class StringIndexOfBlock : Block
    {
        public StringIndexOfBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_InText));
            // The END dropdown is attached to the FIND input, so the row reads: in text VALUE,
            // find FIRST/LAST occurrence of FIND.
            AppendValueInput("FIND")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_Find_1))
                .AppendFieldDropdown(new OptionList
                {
                    { Loc(Localization.Keys.StringIndexOfBlock_First), "FIRST" },
                    { Loc(Localization.Keys.StringIndexOfBlock_Last), "LAST" },
                }, "END")
                .AppendField(Loc(Localization.Keys._General_OccurrenceOfText));

            SetInputsInline(true);
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Number");
            SetToolTip(Loc(Localization.Keys._General_ReturnsTheIndexOfTheFirstOrLastOccurrenceOfTheFirstTextInThe));
        }

        public override CodeInfo GenerateCode()
        {
            // Unconnected inputs fall back to the empty Lua string ''.
            string find = Blockx.Lua.ValueToCode(this, "FIND", Order.None) ?? "''";
            string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";
            string end = GetFieldValue("END") as string;

            // Only "FIRST" selects firstIndexOf; every other END value emits lastIndexOf. The
            // description's example (END LAST, FIND ' ') gives string.lastIndexOf(BaseText, ' ').
            return ($"string.{(end == "FIRST" ? "firstIndexOf" : "lastIndexOf")}({value}, {find})", Order.Atomic);
        }
    }
}
