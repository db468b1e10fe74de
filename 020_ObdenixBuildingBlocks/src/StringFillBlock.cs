/*
 * Builds the visual block that pads a text to a given number of characters and turns it into a
 * single Lua call. The constructor lays out one inline row: the connected TEXT value followed by a
 * START/END dropdown, a CHAR text box and a COUNT number box. At generation time, GenerateCode
 * reads those three fields with the TEXT code and picks the leading or trailing padding function.
 * The block plugs into any String-typed input.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for fill text
    /// </summary>
    [BlockDescription(Description = "Fills a text until it has a given amount of chars.",
        ReturnType = "String",
        InputType = "METHOD:Enum (START|END), CHAR:String, COUNT: Number, TEXT:String",
        XmlExample = "<block type=\"pb_log_text\">\n" +
        "    <value name=\"VALUE\">\n" +
        "        <block type=\"text_2\">\n" +
        "            <field name=\"TEXT\">Output is 000AB: </field>\n" +
        "            <value name=\"VALUE\">\n" +
        "                <block type=\"text_fill\" inputsInline=\"True\">\n" +
        "                    <field name=\"METHOD\">START</field>\n" +
        "                    <field name=\"CHAR\">0</field>\n" +
        "                    <field name=\"COUNT\">5</field>\n" +
        "                    <value name=\"TEXT\">\n" +
        "                        <block type=\"text_2\">\n" +
        "                            <field name=\"TEXT\">AB</field>\n" +
        "                        </block>\n" +
        "                    </value>\n" +
        "                </block>\n" +
        "            </value>\n" +
        "        </block>\n" +
        "    </value>\n" +
        "</block>"
        )]
    [TypeName("text_fill")]
    public class StringFillBlock : Block
    {
        public StringFillBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // The dropdown's stored values are "START" and "END"; GenerateCode compares only
            // against "START", so any other stored value produces trailing padding.
            FieldDropdown fieldGetMethod = new FieldDropdown(new OptionList
            {
                { Loc(Localization.Keys.SnippetsCollection_AtStart), "START" },
                { Loc(Localization.Keys.SnippetsCollection_AtEnd), "END" }
            });

            // Defaults: pad to 2 characters using "0", so an untouched block turns 'A' into a call
            // that yields a two-character result.
            FieldNumber fieldNumber = new FieldNumber("2");
            FieldTextInput fieldTextInput = new FieldTextInput("0");
            // All fields hang on the single TEXT input so the whole sentence reads inline; the
            // field names "METHOD", "CHAR" and "COUNT" are the keys GenerateCode reads back.
            AppendValueInput("TEXT")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys.SnippetsCollection_FillString))
                .AppendField(fieldGetMethod, "METHOD")
                .AppendField(Loc(Localization.Keys._General_With))
                .AppendField(fieldTextInput, "CHAR")
                .AppendField(Loc(Localization.Keys.SnippetsCollection_UntilItHas))
                .AppendField(fieldNumber, "COUNT")
                .AppendField(Loc(Localization.Keys.SnippetsCollection_characters));

            SetInputsInline(true);
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
        }

        public override CodeInfo GenerateCode()
        {
            // An unconnected TEXT input falls back to the empty Lua string, so padding still
            // produces COUNT fill characters.
            string text = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            // COUNT is read as a double and written straight into the call, so 5 appears as "5" in
            // the generated code.
            double count = GetFieldValue<double>("COUNT");
            // CHAR is quoted as a Lua string literal, so quotes and backslashes in it stay text.
            var symbol = Blockx.Lua.Quote((string)GetFieldValue("CHAR"));

            // Example from the block description: START, CHAR 0, COUNT 5 and TEXT 'AB' give
            // string.addleadingcharacters('AB', '0', 5), which the description shows as 000AB.
            if (GetFieldValue("METHOD").Equals("START"))
            {
                return ($"string.addleadingcharacters({text}, {symbol}, {count})", Order.High);
            }
            else
            {
                // END emits the same arguments but calls the trailing variant, e.g.
                // string.addendingcharacters('AB', '0', 5).
                return ($"string.addendingcharacters({text}, {symbol}, {count})", Order.High);
            }
        }
    }
}
