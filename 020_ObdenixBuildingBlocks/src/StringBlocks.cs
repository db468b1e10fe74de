/*
 * Defines text-related blocks, each of which builds its inputs, fields, colour, output type and
 * tooltip in its constructor and turns its inputs into Lua code in GenerateCode. GenerateCode
 * returns the code with a precedence order, asks child inputs for code at a given order, and
 * substitutes defaults such as '' or 0 when an input is empty. The three literal text blocks share
 * one context-menu pattern: they enable wrapping options, offer quick-wrap actions, and pass a
 * clicked action id to HandleDefaultQuickWrapActionID before the base handler runs. The character
 * block also adds or removes its AT input whenever its WHERE dropdown changes.
 */
namespace Obdenix.BuildingBlocks
{

    using Newtonsoft.Json.Linq;

    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// text_multiline
    /// </summary>
    [TypeName("text_multiline", new string[] { }), BlockDescription("Multiline text.", "String", "VALUE:String", "<block type=\"text_multiline\"><field name=\"TEXT\">Each workstation gets it's individual\r\nerror description based on the error\r\ncode mapping table</field></block>")]
    public class MultilineStringBlock : Block
    {
        // Shows the multiline text between quote images and lets an optional VALUE input append
        // more text after it.
        public MultilineStringBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteOpen.png"), 12, 12, "\"", null)
                .AppendFieldMultilineTextInput(string.Empty, "TEXT")
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteClose.png"), 12, 12, "\"", null);

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ALetter_Word_OrLineOfText_"));
        }

        // Emits the field text as a Lua long-bracket literal whose bracket level is chosen so the
        // text cannot close it early.
        public override CodeInfo GenerateCode()
        {
            // Code for the optional trailing value, requested at concatenation precedence; null
            // when nothing is connected.
            var valueInputCode = Blockx.Lua.ValueToCode(this, "VALUE", Order.Concatenation);
            string text = (string)GetFieldValue("TEXT");
            // multi-line, i.e. using [[]]
            int numberOfEqualsigns; for (numberOfEqualsigns = 0; (text + "]").Contains("]" + new string('=', numberOfEqualsigns) + "]"); numberOfEqualsigns++) { };
            // The loop above picks the fewest equals signs n for which "]" followed by n equals
            // signs and "]" does not occur in the text with one "]" appended; the extra "]"
            // catches text ending in "]" plus n equals signs, which would otherwise merge with the
            // closing bracket. E.g. text "a]" rejects n = 0 because "a]]" contains "]]", so n = 1
            // and the code is [=[a]]=].
            var equalSigns = new string('=', numberOfEqualsigns);
            var quoteLeft = "[" + equalSigns + "[";
            // Lua long brackets close only on a bracket with the same number of equals signs, so
            // the text needs no escaping inside them.
            var quoteRight = "]" + equalSigns + "]";

            if (valueInputCode != null)
            {
                // With a connected value the literal is joined to it with Lua's .. operator, e.g.
                // [[abc]] .. x, and the result takes concatenation precedence.
                return ($"{quoteLeft}{text}{quoteRight} .. {valueInputCode}", Order.Concatenation);
            }
            // Without a value the long-bracket literal stands alone and is reported as atomic.
            return (quoteLeft + text + quoteRight, Order.Atomic);
        }


        // Returns true so the context menu uses the wrapping options built by
        // GetWrappingBlockOptionsForContextMenu.
        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            // Adds the length-of, to-number and replace-string quick-wrap actions to the base
            // wrapping options.
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(), Block.QuickWrapLengthOf, Block.QuickWrapToNumber, Block.QuickWrapReplaceString);
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            // The quick-wrap action id is handled first, then the base handler runs for the same
            // click.
            string id = this.GetContextMenuActionID(sender);
            this.HandleDefaultQuickWrapActionID(id);
            base.OnContextMenuItemClicked(sender, e);
        }
    }

    /// <summary>
    /// text_2
    /// </summary>
    [TypeName("text_2", new string[] { }), BlockDescription("Text with placeholder/input value.", "String", "VALUE:String|Number; TEXT:String", @"<block type=""text_2""><field name=""TEXT"">ImagePlaceholder.png</field></block>")]
    public class String2Block : Block
    {
        // Single-line counterpart of the multiline block: quoted text with an optional VALUE input
        // that also accepts numbers.
        public String2Block(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck(new[] { "String", "Number" })
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteOpen.png"), 12, 12, "\"", null)
                .AppendFieldTextInput(string.Empty, "TEXT")
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteClose.png"), 12, 12, "\"", null);

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ALetter_Word_OrLineOfText_"));
        }

        public override CodeInfo GenerateCode()
        {
            var valueInputCode = Blockx.Lua.ValueToCode(this, "VALUE", Order.Concatenation);
            // Unlike the multiline block, the field text goes through Blockx.Lua.Quote rather than
            // long brackets.
            string text = Blockx.Lua.Quote((string) GetFieldValue("TEXT"));

            if (valueInputCode != null)
            {
                // E.g. text "Total: " with a connected value v yields the quoted text followed by
                // " .. v".
                return (text + " .. " + valueInputCode, Order.Concatenation);
            }


            return (text, Order.Atomic);
        }

        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            // Tooltip for the quick-add action, with "text" filled into the localised template.
            return this.Loc("Block_QuickAdd_AddSimple_0_Block", "text");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            // Quick add names the block to insert by its type name, here another text_2.
            return "text_2";
        }

        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(), Block.QuickWrapLengthOf, Block.QuickWrapToNumber, Block.QuickWrapReplaceString);
        }


        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            string id = this.GetContextMenuActionID(sender);
            this.HandleDefaultQuickWrapActionID(id);
            base.OnContextMenuItemClicked(sender, e);
        }
    }

    /// <summary>
    /// text_append
    /// </summary>
    [TypeName("text_append", new string[] { }), BlockDescription("Not used - use text_join instead")]
    public class StringAppendBlock : Block
    {
        // Statement block that appends text to a string variable; the data string is read by
        // VariableHelper to preselect the variable, with "item" used when it yields none.
        public StringAppendBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            var v = VariableHelper.GetVariableFromString(data);

            AppendValueInput("TEXT")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_ToStringVariable"))
                .AppendFieldVariable(v == null ? "item" : v.Name, "String", "VAR")
                .AppendField(this.Loc("_General_AppendText"));

            this.SetColour(Constants.BlocksHueLocalVariables);
            this.SetPreviousStatement(true);
            this.SetNextStatement(true);
            this.SetToolTip(this.Loc("_General_AppendSomeTextToVariable_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Converts the VAR field value into the variable name used in the generated code.
            var variable = Blockx.Lua.Names.GetName((string)GetFieldValue("VAR"), NameType.Variable);
            // An empty TEXT input appends the empty Lua string ''.
            var text = Blockx.Lua.ValueToCode(this, "TEXT", Order.Concatenation) ?? "''";
            // E.g. variable s with text t yields the line "s = s .. t" ending in a newline, so
            // consecutive statements stay on separate lines.
            return $"{variable} = {variable} .. {text}\n";
        }
    }

    /// <summary>
    /// text
    /// </summary>
    [TypeName("text", new string[] { }), BlockDescription("Constant text.", "String", "TEXT:String", "<block type=\"text\"><field name=\"TEXT\">yyyyMMddHHmmss</field></block>")]
    public class StringBlock : Block
    {
        // Constant text between quote images, with no value input, so its code is always a single
        // atomic literal.
        public StringBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteOpen.png"), 12, 12, "\"", null)
                .AppendFieldTextInput(string.Empty, "TEXT")
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteClose.png"), 12, 12, "\"", null);

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ALetter_Word_OrLineOfText_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Quoted field text, with string.Empty used if Quote returns null.
            return (Blockx.Lua.Quote((string) GetFieldValue("TEXT")) ?? string.Empty, Order.Atomic);
        }

        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return this.Loc("Block_QuickAdd_AddSimple_0_Block", "text");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            // Quick add from this block inserts a text_2 block rather than another text block.
            return "text_2";
        }

        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            // Same quick-wrap actions as the other text blocks, passed in a different sequence:
            // length-of, replace-string, to-number.
            return CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(), Block.QuickWrapLengthOf, Block.QuickWrapReplaceString, Block.QuickWrapToNumber);
        }


        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            string id = this.GetContextMenuActionID(sender);
            this.HandleDefaultQuickWrapActionID(id);
            base.OnContextMenuItemClicked(sender, e);
        }
    }

    /// <summary>
    /// text_changeCase
    /// </summary>
    [TypeName("text_changeCase", new string[] { }), BlockDescription("Converts to upper/lower case.", "String", "VALUE:String; CASE:Enum", @"<block type=""text_changeCase""><field name=""CASE"">LOWERCASE</field><value name=""VALUE""><block type=""pb_get_variable""><field name=""VAR"">SearchInput</field></block></value></block>")]
    public class StringChangeCaseBlock : Block
    {
        // Converts a string input to upper or lower case, chosen by the CASE dropdown.
        public StringChangeCaseBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("StringChangeCaseBlock_ChangeTo"))
                .AppendFieldDropdown(new OptionList { { this.Loc("StringChangeCaseBlock_UpperCase"), "UPPERCASE" }, { this.Loc("StringChangeCaseBlock_LowerCase"), "LOWERCASE" } }, "CASE");

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ReturnACopyOfTheTextInADifferentCase_"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty input becomes '' so the call stays valid; Order.None because the value sits
            // inside the call's parentheses.
            string argument0 = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";
            // Any CASE value other than UPPERCASE, including LOWERCASE, produces string.lower.
            var upper = (string) GetFieldValue("CASE") == "UPPERCASE";
            // E.g. UPPERCASE with input name yields string.upper(name), reported as atomic.
            return (upper ? "string.upper(" + argument0 + ")" : "string.lower(" + argument0 + ")", Order.Atomic);
        }

    }

    /// <summary>
    /// text_charAt
    /// </summary>
    [TypeName("text_charAt", new string[] { }), BlockDescription("Not used anymore")]
    public class StringCharAtBlock : Block
    {
        // Returns one character of a text; the WHERE dropdown decides which, and the AT position
        // input exists only for choices that need a number.
        public StringCharAtBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            var whereField = new FieldDropdown(new OptionList
            {
                {this.Loc("StringCharAtBlock_FromStart"), "FROM_START"},
                {this.Loc("StringCharAtBlock_FromEnd"), "FROM_END"},
                {this.Loc("StringCharAtBlock_FirstLetter"), "FIRST"},
                {this.Loc("StringCharAtBlock_LastLetter"), "LAST"},
                {this.Loc("StringCharAtBlock_RandomLetter"), "RANDOM"},
            });
            // Subscribing to the dropdown control lets the block add or remove AT as soon as
            // another option is picked.
            whereField.Control.SelectionChanged += this.OnWhereFieldSelectionChanged;

            AppendValueInput("VALUE")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_InText"));

            AppendDummyInput()
                .AppendField(this.Loc("_General_Get_1"))
                .AppendField(whereField, "WHERE");

            // Called with no selection, which UpdateInputs treats as FROM_START, so a new block
            // starts with the AT input; no event is raised during construction.
            this.UpdateInputs(null, false);

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ReturnsTheLetterAtTheSpecifiedPosition_"));
        }

        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            // Copies the current WHERE choice onto the marker block so it carries the same option.
            markerBlock.SetFieldValue((string)GetFieldValue("WHERE"), "WHERE");
        }

        // Brings the AT input in line with a WHERE value: it is removed for FIRST, LAST and
        // RANDOM, and added if missing for any other value.
        private void UpdateInputs(string @where, bool raiseEvent)
        {
            if (string.IsNullOrWhiteSpace(@where)) { @where = "FROM_START"; }
            var atInput = this.GetInput("AT");
            bool changed = false;
            if (@where == "FIRST" || @where == "LAST" || @where == "RANDOM")
            {
                if (atInput != null)
                {
                    if (atInput.IsConnected())
                    {
                        // The connected block is detached and bumped away from the input before
                        // the input is removed.
                        var connection = atInput.Connection.TargetConnection;
                        atInput.Connection.Disconnect();
                        connection.BumpAwayFrom(atInput.Connection);
                    }
                    this.RemoveInput("AT");
                }
            }
            else
            {
                if (atInput == null)
                {
                    // changed is set only when AT is added; removing AT leaves it false.
                    changed = true;
                    AppendValueInput("AT")
                        .SetCheck(new[] { "Number" });
                }
            }

            // raiseEvent is false during construction and true when the dropdown selection
            // changes.
            if (raiseEvent) { this.RaiseBlockChangedCustomEvent(new StringCharAtCustomEventInfo(changed)); }
        }

        // Builds a string.sub call, or string.randomLetter for RANDOM, from WHERE, AT and VALUE.
        public override CodeInfo GenerateCode()
        {
            var where = (string)GetFieldValue("WHERE");
            // A FROM_END position is prefixed with a minus sign, so it is requested at unary
            // precedence and a looser child expression is parenthesised before negation.
            Order orderAT = where == "FROM_END" ? Order.Unary : Order.None;
            // Without AT code the position defaults to 1.
            var at = Blockx.Lua.ValueToCode(this, "AT", orderAT) ?? "1";
            string text = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";

            string code = null;
            // RANDOM ignores the position and passes only the text to string.randomLetter.
            if (where == "RANDOM")
            {
                code = "string.randomLetter(" + text + ")";
            }
            else
            {
                string start = string.Empty;
                if (where == "FIRST")
                {
                    start = "1";
                }
                else if (where == "LAST")
                {
                    // Lua string indices may be negative and count back from the end, so -1
                    // selects the last character.
                    start = "-1";
                }
                else if (where == "FROM_START")
                {
                    start = at;
                }
                else if (where == "FROM_END")
                {
                    // E.g. FROM_END with AT 2 gives -2, the second character from the end.
                    start = "-" + at;
                }

                // Start and end are the same index, so string.sub returns one character:
                // FROM_START with AT 3 on s gives string.sub(s, 3, 3).
                code = $"string.sub({text}, {start}, {start})";
            }

            return (code, Order.High);
        }

        // Reads the new selection back from the WHERE field and updates AT, raising the change
        // event.
        private void OnWhereFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateInputs((string)GetFieldValue("WHERE"), true);
        }
    }

    /// <summary>
    /// text_colour
    /// </summary>
    [TypeName("text_colour", new string[] { }), BlockDescription("Not used anymore")]
    public class StringColourBlock : Block
    {
        // Colour text literal whose field defaults to "#FF0000" and passes every edit through
        // Validate.
        public StringColourBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteOpen.png"), 12, 12, "\"", null)
                .AppendField(new FieldTextInput("#FF0000", Validate), "TEXT")
                .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteClose.png"), 12, 12, "\"", null);

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ATextToDefineAColour_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The field text, as normalised by Validate, is emitted as a quoted literal.
            return (Blockx.Lua.Quote((string) GetFieldValue("TEXT")), Order.Atomic);
        }

        // Normalises an entered colour: ColorConverter accepts forms such as named colours and hex
        // codes, and Color.ToString writes them back as #AARRGGBB, so "red" becomes "#FFFF0000".
        private static object Validate(Field field, object newValue)
        {
            try
            {
                var c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(newValue as string);
                return c.ToString();
            }
            catch
            {
                // Any value that fails to parse yields null instead of a colour string.
                return null;
            }
        }
    }

    /// <summary>
    /// text_contains
    /// </summary>
    [TypeName("text_contains", new string[] { }), BlockDescription("Checks whether `VALUE` contains `FIND`.", "Boolean", "FIND:String; VALUE:String", @"<block type=""text_contains""><value name=""FIND""><block type=""text_replace""><value name=""FROM""><block type=""text_2""><field name=""TEXT""> </field></block></value><value name=""TO""><block type=""text_2""><field name=""TEXT"" /></block></value><value name=""TEXT""><block type=""text_changeCase""><field name=""CASE"">LOWERCASE</field><value name=""VALUE""><block type=""pb_get_variable""><field name=""VAR"">SearchInput</field></block></value></block></value></block></value><value name=""VALUE""><block type=""text_replace""><value name=""FROM""><block type=""text_2""><field name=""TEXT""> </field></block></value><value name=""TO""><block type=""text_2""><field name=""TEXT"" /></block></value><value name=""TEXT""><block type=""text_changeCase""><field name=""CASE"">LOWERCASE</field><value name=""VALUE""><block type=""pb_get_dataflow_parameter_item_column"" data=""Fehlermeldung~String"" /></value></block></value></block></value></block>")]
    public class StringContainsBlock : Block
    {
        // Boolean test of whether the FIND text occurs in the VALUE text, with the inputs laid out
        // inline.
        public StringContainsBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("FIND")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_Contains_1"));

            AppendValueInput("VALUE")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_In"));

            this.SetInputsInline(true);
            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "Boolean" });
            this.SetToolTip(this.Loc("_General_ReturnsABooleanValueIfTheFirstTextIsContainedWithinTheSecond"));
        }

        public override CodeInfo GenerateCode()
        {
            var find = Blockx.Lua.ValueToCode(this, "FIND", Order.None) ?? "''";
            var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";
            // VALUE is passed first and FIND second, the reverse of the order the inputs are
            // appended, e.g. string.contains(s, f).
            return ($"string.contains({value}, {find})", Order.Atomic);
        }
    }

    /// <summary>
    /// text_contains_pattern
    /// </summary>
    [TypeName("text_contains_pattern", new string[] { }), BlockDescription("Checks whether the REGEX pattern is contained in the text.", "Boolean", "TEXT: String, PATTERN: String (Regex)", @"<block type=""controls_ifelseif_growable"" ELSEIFS=""0""><value name=""IF0""><block type=""text_contains_pattern"" inputsInline=""True""><value name=""TEXT""><block type=""text_2""><field name=""TEXT"" xml:space=""preserve"">Hello World</field></block></value><value name=""PATTERN""><block type=""text_2""><field name=""TEXT"" xml:space=""preserve"">World$</field></block></value></block></value><statement name=""DO0""><block type=""pb_log_text""><value name=""VALUE""><block type=""text""><field name=""TEXT"" xml:space=""preserve"">String ends with World</field></block></value></block></statement></block>")]
    public class StringContainsPatternBlock : Block
    {
        // Boolean test of whether the PATTERN input is contained in the TEXT input, with the
        // inputs laid out inline.
        public StringContainsPatternBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("TEXT")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("StringContainsPatternBlock_Contains"));

            AppendValueInput("PATTERN")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("StringContainsPatternBlock_ThePattern"));

            this.SetInputsInline(true);
            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "Boolean" });
            this.SetToolTip(this.Loc("StringContainsPatternBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Empty inputs become '' so the generated call always has two arguments.
            string text = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            // The pattern input is passed as an expression, so its runtime value is used as the
            // pattern.
            string pattern = Blockx.Lua.ValueToCode(this, "PATTERN", Order.None) ?? "''";
            // The call is reported at relational precedence rather than as atomic.
            return ($"string.containspattern({text}, {pattern})", Order.Relational);
        }
    }

    /// <summary>
    /// text_convert
    /// </summary>
    [TypeName("text_convert", new string[] { }), BlockDescription("Converts number/boolean to string.", "String", "VALUE:Number|Boolean", @"<block type=""text_convert""><value name=""VALUE""><block type=""pb_get_listitem_number_column_index"" data=""True~False""><field name=""LIST"">DF_CurrentMaterials</field><field name=""COLUMN"">Number</field><value name=""INDEX""><block type=""variables_get"" data=""index~Number""><field name=""VAR"" variabletype=""Number"">index</field></block></value></block></value></block>")]
    public class StringConvertBlock : Block
    {
        // Converts a number or boolean input to text with Lua's tostring.
        public StringConvertBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck(new[] { "Number", "Boolean" })
                .AppendField(this.Loc("_General_ToString"));

            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "String" });
            this.SetToolTip(this.Loc("_General_ConvertInputValue_numberOrBoolean_ToString_"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty input converts the number 0, giving tostring(0).
            var valueInputCode = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "0";

            var code = "tostring(" + valueInputCode + ")";
            return (code, Order.Atomic);
        }

        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return this.Loc("StringConvertBlock_QuickAdd_AddSimpleNumberBlock");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            // Quick add from this block inserts a math_number block, matching its number input.
            return "math_number";
        }
    }

    /// <summary>
    /// text_count
    /// </summary>
    [TypeName("text_count", new string[] { }), BlockDescription("Number of occurrences of `SUB` in `TEXT`.", "Number", "SUB:String; TEXT:String", @"<block type=""pb_log_text""> <value name=""VALUE""> <block type=""text_2""> <field name=""TEXT"">Appears 3x</field> <value name=""VALUE""> <block type=""text_count"" inputsInline=""True""> <value name=""SUB""> <block type=""text_2""> <field name=""TEXT"">De</field> </block> </value> <value name=""TEXT""> <block type=""text_2""> <field name=""TEXT"">Der Deckel deckt Decken</field> </block> </value> </block> </value> </block> </value></block>")]
    public class StringCountBlock : Block
    {
        // Counts the occurrences of SUB within TEXT and outputs a number, with the inputs laid out
        // inline.
        public StringCountBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("SUB")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_Count_1"));

            AppendValueInput("TEXT")
                .SetCheck(new[] { "String" })
                .AppendField(this.Loc("_General_In"));

            this.SetInputsInline(true);
            this.SetColour(Constants.BlocksHueText);
            this.SetOutput(true, new[] { "Number" });
            this.SetToolTip(this.Loc("_General_CountHowManyTimesSomeTextOccursWithinSomeOtherText_"));
        }

        public override CodeInfo GenerateCode()
        {
            var text = Blockx.Lua.ValueToCode(this, "TEXT", Order.None) ?? "''";
            var sub = Blockx.Lua.ValueToCode(this, "SUB", Order.None) ?? "''";
            // TEXT is passed first and SUB second, the reverse of the order the inputs are
            // appended, e.g. string.count(s, 'De'); the call is reported at High precedence.
            return ($"string.count({text}, {sub})", Order.High);
        }
    }
}
