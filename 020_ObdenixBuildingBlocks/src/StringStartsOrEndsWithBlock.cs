/*
 * Builds the Boolean block that tests whether a text starts or ends with another text. The inline
 * row shows the dropdown with FIND, then the searched VALUE. GenerateCode picks startsWith or
 * endsWith from the END field and passes VALUE before FIND.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for check if text starts or ends with another text
    /// </summary>
    [BlockDescription(Description = "Checks Starts/EndsWith depending on `END`.",
        ReturnType = "Boolean",
        InputType = "FIND:String; END:Enum(STARTS|END); VALUE:String",
        XmlExample = @"<block type=""pb_log_text"">
  <value name=""VALUE"">
    <block type=""text_join"" ITEMS=""2"">
      <value name=""ADD0"">
        <block type=""text_2"">
          <field name=""TEXT"">True: </field>
          <value name=""VALUE"">
            <block type=""text_convert"">
              <value name=""VALUE"">
                <block type=""text_startsOrEndsWith"" inputsInline=""True"">
                  <field name=""END"">STARTS</field>
                  <value name=""FIND"">
                    <block type=""text_2"">
                      <field name=""TEXT"">Hello</field>
                    </block>
                  </value>
                  <value name=""VALUE"">
                    <block type=""text_2"">
                      <field name=""TEXT"">Hello World</field>
                    </block>
                  </value>
                </block>
              </value>
            </block>
          </value>
        </block>
      </value>
      <value name=""ADD1"">
        <block type=""text_2"">
          <field name=""TEXT"">True: </field>
          <value name=""VALUE"">
            <block type=""text_convert"">
              <value name=""VALUE"">
                <block type=""text_startsOrEndsWith"" inputsInline=""True"">
                  <field name=""END"">ENDS</field>
                  <value name=""FIND"">
                    <block type=""text_2"">
                      <field name=""TEXT"">World</field>
                    </block>
                  </value>
                  <value name=""VALUE"">
                    <block type=""text_2"">
                      <field name=""TEXT"">Hello World</field>
                    </block>
                  </value>
                </block>
              </value>
            </block>
          </value>
        </block>
      </value>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_startsOrEndsWith")]
    public class StringStartsOrEndsWithBlock : Block
    {
        public StringStartsOrEndsWithBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            // The END dropdown stores "STARTS" or "ENDS" and sits on the FIND input, so the row
            // reads: starts/ends with FIND in VALUE.
            AppendValueInput("FIND")
                .SetCheck("String")
                .AppendFieldDropdown(new OptionList
            {
                { Loc(Localization.Keys.StringStartsOrEndsWithBlock_Starts), "STARTS" },
                { Loc(Localization.Keys.StringStartsOrEndsWithBlock_Ends), "ENDS" },
            }, "END")
                .AppendField(Loc(Localization.Keys._General_With));
            // VALUE is the text being tested; it comes second on screen but first in the generated
            // call.
            AppendValueInput("VALUE")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_In));
            SetInputsInline(true);
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Boolean");
            SetToolTip(Loc(Localization.Keys._General_ReturnsABooleanValueIfTheFirstTextStartsOrEndsWithinTheSecon));
        }

        /// <summary>
        /// Generate the code from the given block.
        /// </summary>
        /// <returns>The block code</returns>
        public override CodeInfo GenerateCode()
        {
            // Both unconnected inputs fall back to '', so an empty FIND is passed as an empty
            // string.
            string find = Blockx.Lua.ValueToCode(this, "FIND", Order.None) ?? "''";
            string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";
            // END is read as a string; a missing value is null here and selects endsWith below.
            string end = GetFieldValue("END") as string;

            // Only "STARTS" selects startsWith; everything else gives endsWith. The description's
            // examples give string.startsWith('Hello World', 'Hello') and string.endsWith('Hello
            // World', 'World').
            return ($"string.{(end == "STARTS" ? "startsWith" : "endsWith")}({value}, {find})", Order.Atomic);
        }
    }
}
