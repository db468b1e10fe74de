/*
 * Builds the block that removes whitespace from one or both ends of a text using Lua string.gsub.
 * The MODE dropdown (BOTH, LEFT, RIGHT) picks the pattern. Each pattern keeps a capture that the
 * '%1' replacement writes back.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for trim text
    /// </summary>
    [BlockDescription(Description = "Trims spaces (left/right/both).",
        ReturnType = "String",
        InputType = "TEXT:String; MODE:Enum",
        XmlExample = @"<block type=""text_trim"">
  <field name=""MODE"">BOTH</field>
  <value name=""TEXT"">
    <block type=""pb_get_listitem_column_index"" data=""False~True"">
      <field name=""LIST"">List_Receiver</field>
      <field name=""COLUMN"">ReceiverNumber</field>
      <value name=""INDEX"">
        <block type=""variables_get"" data=""i~Number"">
          <field name=""VAR"" variabletype=""Number"">r</field>
        </block>
      </value>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_trim")]
    public class StringTrimBlock : Block
    {
        public StringTrimBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The MODE dropdown sits on the TEXT input; its stored values are the keys
            // GenerateCode compares.
            AppendValueInput("TEXT")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_TrimSpacesFrom))
                .AppendFieldDropdown(new OptionList
                {
                    { Loc(Localization.Keys.StringTrimBlock_BothSides), "BOTH" },
                    { Loc(Localization.Keys.StringTrimBlock_LeftSide), "LEFT" },
                    { Loc(Localization.Keys.StringTrimBlock_RightSide), "RIGHT" },
                }, "MODE");

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc(Localization.Keys._General_ReturnACopyOfTheTextWithSpacesRemovedFromOneOrBothEnds_));
        }

        public override CodeInfo GenerateCode()
        {
            // An unconnected input becomes '', which every pattern leaves unchanged.
            string text = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            string mode = GetFieldValue("MODE") as string;
            if (mode == "BOTH")
            {
                // '^%s*' skips leading whitespace, the lazy '(.-)' captures up to the trailing
                // '%s*$', and '%1' keeps only the capture, so '  ab ' becomes 'ab'.
                return ("string.gsub(" + text + ", '^%s*(.-)%s*$', '%1')", Order.Atomic);
            }
            else if (mode == "LEFT")
            {
                return ("string.gsub(" + text + ", '^%s*(,-)', '%1')", Order.Atomic);
            }
            else
            {
                // Any mode other than BOTH or LEFT lands here. The lazy capture stops before the
                // final run of whitespace, so 'ab  ' becomes 'ab'.
                return ("string.gsub(" + text + ", '(.-)%s*$', '%1')", Order.Atomic);
            }
        }
    }
}
