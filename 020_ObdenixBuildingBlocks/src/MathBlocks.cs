/*
 * Number-related expression blocks that emit Lua: constants, a 0 to 255 text field, a property
 * test, random numbers, rounding and single-operand functions. Each GenerateCode returns the code
 * together with an Order that tells the consuming block how tightly the expression binds. Operands
 * are requested with the Order of the spot they are placed in. The constant blocks format numbers
 * with the invariant culture, so a decimal point rather than a comma reaches the Lua code, and an
 * empty value input is replaced by "0".
 */
using System;
using System.Globalization;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Constant number block that can also wrap itself in a text_convert block, either through
    /// quick wrap or through the context menu.
    /// </summary>
    [TypeName("math_number")]
    [BlockDescription(
        description: "Constant number.",
        output: "Number",
        fields: "NUM:Number",
        examples: "<block type=\"math_number\"><field name=\"NUM\">0</field></block>"
    )]
    
    public class MathNumberBlock : Block
    {
        /// <summary>
        /// XML of a text_convert block whose VALUE input holds the {CURRENTBLOCKXML} placeholder.
        /// GetDefaultQuickWrapBlockXml and the context-menu action hand out the same string.
        /// </summary>
        public const string WrapInToStringXml =
            "\r\n" +
            "            <block type=\"text_convert\" xmlns=\"http://schemas.obdenix.com/buildingblocks/xml\">\r\n" +
            "                <value name=\"VALUE\">\r\n" +
            "                    {CURRENTBLOCKXML}\r\n" +
            "                </value>\r\n" +
            "            </block>";

        /// <summary>
        /// The NUM field starts at 0, and the output is typed Number for value inputs that check
        /// for it.
        /// </summary>
        public MathNumberBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            Input input = this.AppendDummyInput();
            input.AppendFieldNumber(0, name: "NUM");

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_ANumber_"));
        }

        /// <summary>
        /// A negative constant reports Order.Unary because "-3" is a unary minus in Lua, which lets
        /// the consumer parenthesize where needed: under "^", -3^2 means -(3^2). Other values are
        /// Atomic, and 0.5 is written "0.5" whatever the UI culture.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            double value = (double)base.GetFieldValue("NUM");
            Order order = value < 0.0 ? Order.Unary : Order.Atomic;

            string docCode = value.ToString(CultureInfo.InvariantCulture);
            return (docCode, order);
        }

        public override bool HasDefaultQuickWrapBlock() => true;

        public override string GetDefaultQuickWrapTooltip()
        {
            return Loc("MathNumberBlock_QuickWrap_WrapIn_tostring_Block");
        }

        public override string GetDefaultQuickWrapBlockXml()
        {
            return WrapInToStringXml;
        }

        protected override bool UseWrappingBlockOptionsForContextMenu() => true;

        /// <summary>
        /// Starts from the base options, or a new list when base returns null, and adds a
        /// "TOSTRING" entry labelled "tostring".
        /// </summary>
        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            ContextMenuOptions menu = base.GetWrappingBlockOptionsForContextMenu() ?? new ContextMenuOptions();

            menu.Add("TOSTRING", "tostring");
            return menu;
        }

        /// <summary>
        /// Base handling runs first; the "WRAPIN-TOSTRING" action wraps this block with the same
        /// XML as quick wrap, and other action ids get no extra handling here.
        /// </summary>
        protected override void OnContextMenuItemClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            base.OnContextMenuItemClicked(sender, e);

            switch (GetContextMenuActionID(sender))
            {
                case "WRAPIN-TOSTRING":
                    WrapInBlock(xml: WrapInToStringXml);
                    break;
            }
        }
    }

    /// <summary>
    /// Numeric text block whose validator keeps the text a whole number from 0 to 255, starting at
    /// "150".
    /// </summary>
    [TypeName("math_number_colour")]
    [BlockDescription(
        description:"Not used anymore"
	)]
    public class MathNumberColourBlock : Block
    {
        public MathNumberColourBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            Input input = this.AppendDummyInput();
            input.AppendField(new FieldTextInput("150", MathNumberColourBlock.Validate), "NUMTEXT");

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_ANumberBetween0And255_"));
        }

        public override CodeInfo GenerateCode()
        {
            // uint.Parse depends on the validator having kept the text a plain unsigned integer;
            // the parsed value is written back with the invariant culture.
            uint value = uint.Parse((string)base.GetFieldValue("NUMTEXT"));
            return (value.ToString(CultureInfo.InvariantCulture), Order.Atomic);
        }

        /// <summary>
        /// Returns the normalized number text for accepted input and null for anything else. For
        /// example "007" gives "7" and "255" stays "255", while "256", "-1" and "1.5" give null.
        /// </summary>
        private static object Validate(Field field, object newValue)
        {
            uint number;
            if (uint.TryParse(newValue as string, out number))
            {
                if (number <= 255u)
                {
                    return number.ToString();
                }
            }
            return null;
        }
    }

    [TypeName("math_number_positive_integer")]
    [BlockDescription(
        description: "Not used anymore"
	)]
    public class MathNumberPositiveIntegerBlock : Block
    {
        /// <summary>
        /// The number field has minimum 0, no maximum, precision 1 and default 100; hue 310 is
        /// passed directly instead of a Constants value.
        /// </summary>
        public MathNumberPositiveIntegerBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendDummyInput().AppendField(this.Loc("_General_NumberPositiveInteger"))
                                   .AppendFieldNumber(defaultValue: 100, minimum: 0, maximum: null, precision: 1, name: "NUM");
            base.SetColour(310);
            base.SetOutput(true, new string[] { "Number" });
        }

        public override CodeInfo GenerateCode()
        {
            // The field holds a double, so 100 is written as "100" in invariant format.
            double value = (double)base.GetFieldValue("NUM");
            return (value.ToString(CultureInfo.InvariantCulture), Order.Atomic);
        }
    }

    [TypeName("math_number_property")]
    [BlockDescription(
        description: "Checks properties (even/odd/whole/positive/negative).",
        output: "Boolean",
        fields: "NUM:Number; PROPERTY:Enum(even|odd|whole|positive|negative)",
        examples: "<block type=\"math_number_property\"><value name=\"NUM\"><block type=\"math_number\"><field name=\"NUM\">2</field></block></value><field name=\"PROPERTY\">EVEN</field></block>"
    )]
    public class MathNumberPropertyBlock : Block
    {
        /// <summary>
        /// The operand input accepts Number values. The dropdown stores EVEN, ODD, WHOLE, POSITIVE
        /// or NEGATIVE, which GenerateCode switches on.
        /// </summary>
        public MathNumberPropertyBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendValueInput("NUM").SetCheck(new string[] { "Number" });

            OptionList options = new OptionList()
            {
                { this.Loc("MathNumberPropertyBlock_Even"), "EVEN" },
                { this.Loc("MathNumberPropertyBlock_Odd"), "ODD" },
                { this.Loc("MathNumberPropertyBlock_Whole"), "WHOLE" },
                { this.Loc("MathNumberPropertyBlock_Positive"), "POSITIVE" },
                { this.Loc("MathNumberPropertyBlock_Negative"), "NEGATIVE" }
            };

            this.AppendDummyInput().AppendFieldDropdown(options, "PROPERTY");

            this.SetInputsInline(true);

            this.SetColour(Constants.BlocksHueMath);
            this.SetOutput(true, new string[] { "Boolean" });
            this.SetToolTip(this.Loc("_General_CheckIfANumberIsAnEven_Odd_Whole_Positive_OrNegativeNumber_R"));
        }

        public override CodeInfo GenerateCode()
        {
            // The operand is requested at Order.Multiplicative because it becomes the left side of
            // "%", and every branch returns Order.Relational for the comparison. An empty input
            // becomes "0", so EVEN then yields "0 % 2 == 0".
            string numberCode = Blockx.Lua.ValueToCode(this, "NUM", Order.Multiplicative) ?? "0";
            string property = (string)base.GetFieldValue("PROPERTY");

            switch (property)
            {
                case "EVEN":
                    return (numberCode + " % 2 == 0", Order.Relational);
                // Lua's % takes the sign of the divisor, so -3 % 2 is 1 and ODD also holds for
                // negative odd numbers. For 2.5 the remainder is 0.5, so such a value is neither
                // even nor odd.
                case "ODD":
                    return (numberCode + " % 2 == 1", Order.Relational);
                // x % 1 is the fractional part, for example 2.5 % 1 = 0.5, so only whole numbers
                // compare equal to 0.
                case "WHOLE":
                    return (numberCode + " % 1 == 0", Order.Relational);
                case "POSITIVE":
                    return (numberCode + " > 0", Order.Relational);
                case "NEGATIVE":
                    return (numberCode + " < 0", Order.Relational);
                // A PROPERTY value outside the five handled keys produces the constant "false".
                default:
                    return ("false", Order.Relational);
            }
        }

    }

    [TypeName("math_random_float")]
    [BlockDescription(
        description: "Random floating point number in `[0.0, 1.0]`.",
        output: "Number",
        fields: "—",
        examples: "<block type=\"math_random_float\" />"
    )]
    public class MathRandomFloatBlock : Block
    {
        public MathRandomFloatBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendDummyInput().AppendField(this.Loc("_General_RandomFraction"));

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_ReturnARandomFractionBetween0_0And1_0_"));
        }

        /// <summary>
        /// Emits math.random() without arguments, as Order.High because it is a function call.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            return ("math.random()", Order.High);
        }
    }

    [TypeName("math_random_int")]
    [BlockDescription(
        description: "Random integer in the interval `[FROM, TO]`.",
        output: "Number",
        fields: "FROM:Number; TO:Number",
        examples: "<block type=\"math_random_int\"><value name=\"FROM\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value><value name=\"TO\"><block type=\"math_number\"><field name=\"NUM\">3</field></block></value></block>"
    )]

    public class MathRandomIntegerBlock : Block
    {
        public MathRandomIntegerBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendValueInput("FROM").SetCheck(new string[] { "Number" }).AppendField(this.Loc("_General_RandomIntegerFrom"));
            base.AppendValueInput("TO").SetCheck(new string[] { "Number" }).AppendField(this.Loc("_General_And2"));

            base.SetInputsInline(true);

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_ReturnARandomIntegerBetweenTheTwoSpecifiedLimits_Inclusive_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Both bounds are requested at Order.None because each sits alone in the argument
            // list. Missing bounds become 0, so two empty inputs give math.random(0, 0).
            string from = Blockx.Lua.ValueToCode(this, "FROM", Order.None) ?? "0";
            string to = Blockx.Lua.ValueToCode(this, "TO", Order.None) ?? "0";
            return ("math.random(" + from + ", " + to + ")", Order.High);
        }
    }

    [TypeName("math_round")]
    [BlockDescription(
        description: "Rounds number up/down.",
        output: "Number",
        fields: "NUM:Number; OP:Enum",
        examples: "<block type=\"math_round\"><field name=\"OP\">ROUNDUP</field><value name=\"NUM\"><block type=\"pb_get_variable\"><field name=\"VAR\">Number</field></block></value></block>"
    )]
    public class MathRoundBlock : Block
    {
        public MathRoundBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            OptionList options = new OptionList()
            {
                { this.Loc("MathRoundBlock_RoundUp"), "ROUNDUP" },
                { this.Loc("MathRoundBlock_RoundDown"), "ROUNDDOWN" }
            };

            base.AppendValueInput("NUM").SetCheck(new string[] { "Number" })
                                        .AppendFieldDropdown(options, "OP");

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_RoundANumberUpOrDown_"));
        }

        /// <summary>
        /// Any OP other than "ROUNDUP" falls through to math.floor. For 2.5 ceil gives 3 and floor
        /// 2; for -2.5 ceil gives -2 and floor -3.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string value = Blockx.Lua.ValueToCode(this, "NUM", Order.None) ?? "0";
            string operation = (string)base.GetFieldValue("OP");
            string code;
            if (operation == "ROUNDUP")
            {
                code = "math.ceil(" + value + ")";
            }
            else
            {
                code = "math.floor(" + value + ")";
            }

            return (code, Order.High);
        }
    }

    [TypeName("math_round_dec")]
    [BlockDescription(
        description: "Rounds to `DEC` decimal places.",
        output: "Number",
        fields: "NUM:Number; DEC:Number",
        examples: "<block type=\"math_round_dec\"><field name=\"DEC\">1</field><value name=\"NUM\"><block type=\"math_arithmetic\"><value name=\"A\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"Max_Possible_Quantity~Number\" /></value><field name=\"OP\">MULTIPLY</field><value name=\"B\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"Actual_Operating_Time_Minutes~Number\" /></value></block></value></block>"
    )]
    public class MathRoundWithDecimalsBlock : Block
    {
        public MathRoundWithDecimalsBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendValueInput("NUM").SetCheck(new string[] { "Number" })
                                        .AppendField(this.Loc("_General_RoundWithDecimals"))
                                        .AppendFieldNumber(defaultValue: 2, minimum: 1, maximum: null, precision: 1, name: "DEC");

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_RoundANumberWithDecimals_"));
        }

        /// <summary>
        /// DEC comes from a field with minimum 1 and precision 1 and is inserted as a double, so
        /// NUM x with DEC 2 becomes math.roundwithdecimals(x, 2). The call is reported as
        /// Order.High.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string number = Blockx.Lua.ValueToCode(this, "NUM", Order.None) ?? "0";
            double decimals = (double)base.GetFieldValue("DEC");
            return ($"math.roundwithdecimals({ number}, {decimals})", Order.High);
        }
    }
     /// <summary>
     /// Single-operand math block; besides the named functions, its dropdown has a "-" entry stored
     /// as "NEG".
     /// </summary>
     [TypeName("math_single")]
    [BlockDescription(
        description: "Unary operations (e.g. Abs, Sqrt, Sin, ...).",
        output: "Number",
        fields: "NUM:Number; OP:Enum (ROOT|ABS|EXP|LOG|LOG10)",
        examples: 
        "<block type=\"pb_log_text\"> <value name=\"VALUE\"> <block type=\"number_join\" ITEMS=\"3\"> <field name=\"OP\">ADD</field> <value name=\"ADD0\"> <block type=\"math_single\"> <field name=\"OP\">ROOT</field> <value name=\"NUM\"> <block type=\"math_number\"> <field name=\"NUM\">5</field> </block> </value> </block> </value> <value name=\"ADD1\"> <block type=\"math_single\"> <field name=\"OP\">EXP</field> <value name=\"NUM\"> <block type=\"math_number\"> <field name=\"NUM\">5</field> </block> </value> </block> </value> <value name=\"ADD2\"> <block type=\"math_single\"> <field name=\"OP\">ABS</field> <value name=\"NUM\"> <block type=\"math_number\"> <field name=\"NUM\">5</field> </block> </value> </block> </value> </block> </value></block>")]
    public class MathSingleBlock : Block
    {
        public MathSingleBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            OptionList options = new OptionList()
            {
                { this.Loc("MathSingleBlock_SquareRoot"), "ROOT" },
                { this.Loc("MathSingleBlock_Absolute"), "ABS" },
                { "-", "NEG" },
                { this.Loc("MathSingleBlock_Exp"), "EXP" },
                { this.Loc("MathSingleBlock_Log"), "LOG" },
                { this.Loc("MathSingleBlock_Log10_1"), "LOG10" }
            };

            base.AppendValueInput("NUM").SetCheck(new string[] { "Number" })
                                        .AppendFieldDropdown(options, "OP");

            base.SetColour(Constants.BlocksHueMath);
            base.SetOutput(true, new string[] { "Number" });
            base.SetToolTip(this.Loc("_General_ReturnTheSpecificValueOfANumber_"));
        }

        /// <summary>
        /// NEG requests its operand at Order.Unary and returns Order.Unary, so operand 5 gives
        /// "-5". The other operations put the operand inside a call's parentheses, so they request
        /// Order.None and return Order.High.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string operation = (string)base.GetFieldValue("OP");
            if (operation == "NEG")
            {
                string value = Blockx.Lua.ValueToCode(this, "NUM", Order.Unary);
                if (value == null)
                {
                    value = "0";
                }

                return ("-" + value, Order.Unary);
            }
            else
            {
                string value = Blockx.Lua.ValueToCode(this, "NUM", Order.None);

                if (value == null)
                {
                    value = "0";
                }

                switch (operation)
                {
                    case "ROOT":
                        {
                            return ("math.sqrt(" + value + ")", Order.High);
                        }
                    case "ABS":
                        {
                            return ("math.abs(" + value + ")", Order.High);
                        }
                    case "EXP":
                        {
                            return ("math.exp(" + value + ")", Order.High);
                        }
                    case "LOG":
                        {
                            return ("math.log(" + value + ")", Order.High);
                        }
                    case "LOG10":
                        {
                            // LOG10 passes 10 as the base argument to math.log, so math.log(100,
                            // 10) is 2; LOG passes no base and gives the natural logarithm.
                            return ("math.log(" + value + ", 10)", Order.High);
                        }
                    // An OP outside the handled keys returns the operand code unchanged, with
                    // Order.None.
                    default:
                        {
                            return (value, Order.None);
                        }
                }
            }
        }
    }
}
