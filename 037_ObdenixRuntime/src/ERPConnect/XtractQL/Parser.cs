using System;
using System.Collections;
using System.Text;

namespace ERPConnect.XtractQL
{
    /// <summary>
    /// Turns XQL text into commands, separated by ';':
    /// <code>
    /// SELECT [TOP n] [SKIP n] * | field [AS alias], ... FROM [TABLE] name | QUERY 'name' | BWQUERY name
    ///     [INTO @var] [USING VARIANT 'v'] [WHERE ...] [WITH-OPTIONS (KEY = value, ...)]
    /// EXECUTE FUNCTION 'name' [EXPORTS p = value | @var, ...] [IMPORTS p INTO @var, ...]
    ///     [CHANGING p = value INTO @var, ...] [TABLES t = @var | t INTO @var, ...]
    /// EXECUTE REPORT 'name' [INTO @var] [USING VARIANT 'v'] [WHERE ranges] [WITH-OPTIONS (...)]
    /// EXECUTE MDX 'statement' INTO @var
    /// DESCRIBE TABLE | FUNCTION | STRUCTURE | REPORT | QUERY name [INTO @var]
    /// </code>
    /// A table SELECT keeps its WHERE text (ABAP syntax) with the @variables it names; a query or
    /// report WHERE gives ranges: field [I|E] op value [AND ...], with BETWEEN low AND high.
    /// </summary>
    public class Parser
    {
        private readonly Tokenizer _tokenizer;

        public Parser(Tokenizer tokenizer)
        {
            _tokenizer = tokenizer ?? throw new ArgumentNullException(nameof(tokenizer));
        }

        public ParserResult Result { get; } = new ParserResult();

        public void Parse()
        {
            while (true)
            {
                var token = _tokenizer.Next();
                switch (token.Type)
                {
                    case TokenKind.EOT:
                        return;
                    case TokenKind.Semikolon:
                        continue;
                    case TokenKind.Select:
                        Result.Commands.Add(ParseSelect());
                        break;
                    case TokenKind.Execute:
                        Result.Commands.Add(ParseExecute());
                        break;
                    case TokenKind.MDX:
                        Result.Commands.Add(ParseMdx());
                        break;
                    case TokenKind.Describe:
                        Result.Commands.Add(ParseDescribe());
                        break;
                    default:
                        throw Error("SELECT, EXECUTE, DESCRIBE or MDX", token);
                }
            }
        }

        private Select ParseSelect()
        {
            var select = new Select();
            while (true)
            {
                if (Accept(TokenKind.Top)) select.Top = int.Parse(Expect(TokenKind.Integer).Value);
                else if (Accept(TokenKind.Skip)) select.Skip = int.Parse(Expect(TokenKind.Integer).Value);
                else break;
            }

            if (!Accept(TokenKind.Asterisk))
            {
                do
                {
                    var field = Name();
                    select.Fields.Add(field);
                    select.FieldsAs.Add(Accept(TokenKind.As) ? Name() : field);
                }
                while (Accept(TokenKind.Comma));
            }

            Expect(TokenKind.From);
            if (Accept(TokenKind.Query)) select.Type = Select.Types.Query;
            else if (Accept(TokenKind.QueryBW)) select.Type = Select.Types.QueryBW;
            else
            {
                Accept(TokenKind.Table);
                select.Type = Select.Types.Table;
            }
            select.Name = Name();

            ParseTail(select, select.WithOptions, select.Type == Select.Types.Table ? select : null);
            return select;
        }

        private object ParseExecute()
        {
            if (Accept(TokenKind.MDX)) return ParseMdx();
            if (Accept(TokenKind.Report))
            {
                var report = new Report { Name = Name() };
                ParseTail(report, report.WithOptions, null);
                ApplyReportOptions(report);
                return report;
            }

            Expect(TokenKind.Function);
            var function = new Function { Name = Name(), Exports = new Hashtable(), Imports = new Hashtable(), Changings = new Hashtable(), Tables = new Hashtable() };
            while (true)
            {
                if (Accept(TokenKind.Exporting)) ParseParameters(function.Exports, true, false);
                else if (Accept(TokenKind.Importing)) ParseParameters(function.Imports, false, true);
                else if (Accept(TokenKind.Changing)) ParseParameters(function.Changings, true, true);
                else if (Accept(TokenKind.Tables)) ParseParameters(function.Tables, true, true);
                else break;
            }
            return function;
        }

        /// <summary>name [= value | @var] [INTO @var], ...</summary>
        private void ParseParameters(Hashtable target, bool allowValue, bool allowInto)
        {
            do
            {
                var parameter = new FunctionParameter();
                var key = Name();
                if (!parameter.SetNameElementCombination(key))
                {
                    throw new XQLException("Invalid parameter name '{0}'.", key);
                }

                if (allowValue && Accept(TokenKind.Equal))
                {
                    var value = _tokenizer.Next();
                    if (value.Type == TokenKind.Variable) parameter.Variable = value.Value;
                    else if (value.Type is TokenKind.String or TokenKind.StringPassThrough or TokenKind.Integer or TokenKind.Number or TokenKind.Identifier) parameter.Scalar = value.Value;
                    else throw Error("a value or @variable", value);
                }

                if (allowInto && Accept(TokenKind.Into))
                {
                    parameter.Into = Expect(TokenKind.Variable).Value;
                }

                target[parameter.Key] = parameter;
            }
            while (Accept(TokenKind.Comma));
        }

        private MDX ParseMdx()
        {
            var mdx = new MDX { Query = Expect(TokenKind.String, TokenKind.StringPassThrough).Value };
            if (Accept(TokenKind.Into)) mdx.Into = Expect(TokenKind.Variable).Value;
            return mdx;
        }

        private Describe ParseDescribe()
        {
            var describe = new Describe();
            var kind = _tokenizer.Next();
            describe.Type = kind.Type switch
            {
                TokenKind.Table => Describe.Types.Table,
                TokenKind.Function => Describe.Types.Function,
                TokenKind.Structure => Describe.Types.Structure,
                TokenKind.Report => Describe.Types.Report,
                TokenKind.Query => Describe.Types.Query,
                TokenKind.QueryBW => Describe.Types.QueryBW,
                _ => throw Error("TABLE, FUNCTION, STRUCTURE, REPORT or QUERY", kind)
            };
            var name = Name();
            switch (describe.Type)
            {
                case Describe.Types.Table: describe.Table = name; break;
                case Describe.Types.Function: describe.Function = name; break;
                case Describe.Types.Structure: describe.Structure = name; break;
                case Describe.Types.Report: describe.Report = name; describe.ReportName = name; break;
                case Describe.Types.QueryBW: describe.QueryBWName = name; break;
                default: describe.Query = name; describe.QueryName = name; break;
            }
            if (Accept(TokenKind.Into)) describe.Into = Expect(TokenKind.Variable).Value;
            return describe;
        }

        /// <summary>INTO, USING VARIANT, WHERE and WITH-OPTIONS, in any order.</summary>
        private void ParseTail(CriteriaList list, System.Collections.Specialized.StringDictionary options, Select tableSelect)
        {
            while (true)
            {
                if (Accept(TokenKind.Into)) list.Into = Expect(TokenKind.Variable).Value;
                else if (Accept(TokenKind.Using))
                {
                    var next = _tokenizer.Next();
                    if (next.Type == TokenKind.Identifier && !next.Value.Equals("VARIANT", StringComparison.OrdinalIgnoreCase)) list.Variant = next.Value;
                    else list.Variant = Name();
                }
                else if (Accept(TokenKind.Where))
                {
                    if (tableSelect != null) ParseWhereText(tableSelect);
                    else ParseRanges(list);
                }
                else if (Accept(TokenKind.WithOptions))
                {
                    Expect(TokenKind.ParenthesisOpen);
                    do
                    {
                        var key = Name().ToUpperInvariant();
                        Expect(TokenKind.Equal);
                        options[key] = _tokenizer.Next().Value;
                    }
                    while (Accept(TokenKind.Comma));
                    Expect(TokenKind.ParenthesisClose);
                }
                else return;
            }
        }

        /// <summary>Keeps the WHERE text of a table select up to WITH-OPTIONS or the statement's end.</summary>
        private void ParseWhereText(Select select)
        {
            var text = new StringBuilder();
            while (_tokenizer.Peek().Type is not (TokenKind.EOT or TokenKind.Semikolon or TokenKind.WithOptions))
            {
                var token = _tokenizer.Next();
                if (text.Length > 0) text.Append(' ');
                switch (token.Type)
                {
                    case TokenKind.Variable:
                        select.WhereClauseVariables.Add(token.Value);
                        text.Append('@').Append(token.Value);
                        break;
                    case TokenKind.String:
                        text.Append('\'').Append(token.Value.Replace("'", "''")).Append('\'');
                        break;
                    case TokenKind.ParenthesisOpen: text.Append('('); break;
                    case TokenKind.ParenthesisClose: text.Append(')'); break;
                    case TokenKind.Comma: text.Append(','); break;
                    case TokenKind.Equal: text.Append('='); break;
                    case TokenKind.Dot: text.Append('.'); break;
                    case TokenKind.Asterisk: text.Append('*'); break;
                    default: text.Append(token.Value ?? token.Type.ToString().ToUpperInvariant()); break;
                }
            }
            select.WhereClause = text.ToString();
        }

        /// <summary>field [I|E] op value [AND ...]; BETWEEN takes "low AND high".</summary>
        private void ParseRanges(CriteriaList list)
        {
            do
            {
                var field = Name();
                var sign = Range.Signs.Include;
                if (Accept(TokenKind.Include)) sign = Range.Signs.Include;
                else if (Accept(TokenKind.Exclude)) sign = Range.Signs.Exclude;

                var op = _tokenizer.Next();
                var option = op.Type switch
                {
                    TokenKind.Equal => Range.Options.EQ,
                    TokenKind.NotEqual => Range.Options.NE,
                    TokenKind.GreaterThan => Range.Options.GT,
                    TokenKind.LessThan => Range.Options.LT,
                    TokenKind.GreaterThanOrEqual => Range.Options.GE,
                    TokenKind.LessThanOrEqual => Range.Options.LE,
                    TokenKind.Between => Range.Options.BT,
                    TokenKind.MatchesPattern => Range.Options.MP,
                    _ => throw Error("a comparison", op)
                };
                var low = Value();
                var high = string.Empty;
                if (option == Range.Options.BT)
                {
                    Expect(TokenKind.And);
                    high = Value();
                }

                if (list.Ranges[field] is not ArrayList ranges)
                {
                    list.Ranges[field] = ranges = new ArrayList();
                }
                ranges.Add(new Range(sign, option, low, high));
            }
            while (Accept(TokenKind.And));
        }

        private static void ApplyReportOptions(Report report)
        {
            foreach (string key in report.WithOptions.Keys)
            {
                var value = report.WithOptions[key];
                if (Array.IndexOf(WithOptions.CustomFunctionKeyNames, key.ToUpperInvariant()) >= 0) report.CustomFunction = value;
                else if (Array.IndexOf(WithOptions.UseBatchKeyNames, key.ToUpperInvariant()) >= 0) report.UseBatch = bool.TryParse(value, out var batch) ? batch : value == "1" || value.Equals("X", StringComparison.OrdinalIgnoreCase);
                else if (Array.IndexOf(WithOptions.SkipTopRowsKeyNames, key.ToUpperInvariant()) >= 0 && int.TryParse(value, out var skip)) report.SkipTopRows = skip;
            }
        }

        private string Value()
        {
            var token = _tokenizer.Next();
            return token.Type switch
            {
                TokenKind.Variable => "@" + token.Value,
                TokenKind.String or TokenKind.StringPassThrough or TokenKind.Integer or TokenKind.Number or TokenKind.Identifier => token.Value,
                _ => throw Error("a value", token)
            };
        }

        private string Name()
        {
            var token = _tokenizer.Next();
            if (token.Type is TokenKind.Identifier or TokenKind.String or TokenKind.StringPassThrough || token.Value != null && token.Type != TokenKind.Variable)
            {
                return token.Value;
            }

            // Keywords may also name tables or fields (for example TABLE or REPORT fields).
            if (token.Type is not (TokenKind.EOT or TokenKind.Semikolon or TokenKind.Comma or TokenKind.ParenthesisOpen or TokenKind.ParenthesisClose))
            {
                return token.Type.ToString().ToUpperInvariant();
            }

            throw Error("a name", token);
        }

        private bool Accept(TokenKind kind)
        {
            if (_tokenizer.Peek().Type != kind) return false;
            _tokenizer.Next();
            return true;
        }

        private Token Expect(params TokenKind[] kinds)
        {
            var token = _tokenizer.Next();
            if (Array.IndexOf(kinds, token.Type) < 0) throw Error(string.Join(" or ", kinds), token);
            return token;
        }

        private static XQLException Error(string expected, Token found) =>
            new XQLException("XQL syntax error: expected {0} but found '{1}'.", expected, found.Value ?? found.Type.ToString());
    }
}
