/*
 * Turns a workspace of blocks into Lua source text. WorkspaceToCode resets Names, declares the
 * used variables, then runs each top block through BlockToCode, which also follows the
 * next-statement chain. Block code calls back into ValueToCode and StatementToCode for its inputs,
 * so every block in one run shares the same Names state. Value code carries an Order that decides
 * parentheses, statement code carries none, and a mismatch throws BlockException.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obdenix.BuildingBlocks
{
    public class CodeGenerator
    {
        #region Class-specific

        private static readonly Regex MultiLineStringOpen = new Regex(@"\[=*\[", RegexOptions.Compiled);

        #endregion 


        #region Instance properties 

        public const string Indent = "   ";

        public Names Names { get; } = new Names();

        #endregion 


        #region Instance constructors

        public CodeGenerator()
        {
        }

        #endregion 


        #region Instance methods 

        #region Common

        public string WorkspaceToCode(Workspace workspace)
        {
            // Reset clears the names taken in an earlier run; without it a repeated name would
            // come back with a suffix, such as x2.
            this.Names.Reset();
            this.Names.VariableMap = workspace.VariableMap;

            var code        = new StringBuilder();
            var definitions = CreateVariablesDefinitionCode(workspace);

            if (definitions != null)
            {
                code.AppendLine(definitions);
            }

            foreach (var block in workspace.TopBlocks(true))
            {
                var info = BlockToCode(block);

                if (info != null)
                {
                    var text = info.Text;

                    // A bare expression is not a Lua statement, so a top-level value block is
                    // assigned to a throwaway local: 1 + 2 becomes local _ = 1 + 2.
                    if (block.HasOutput)
                    {
                        text = $"local _ = {text}\n";
                    }

                    code.AppendLine(text);
                }
            }

            // The first two patterns are anchored to the whole text and drop leading and trailing
            // blank lines; the third strips spaces and tabs before every line break.
            var result = Regex.Replace(code.ToString(), @"^\s+\n", string.Empty);
            result = Regex.Replace(result, @"\n\s+$", string.Empty);
            result = Regex.Replace(result, @"[ \t]+\n", "\n");

            return result;
        }

        /// <summary>
        /// Returns null when nothing is generated. A disabled block is skipped, but its successor
        /// still runs; ignoreChildren restricts the result to this block alone. For statements, the
        /// code of the whole following chain is appended.
        /// </summary>
        public CodeInfo BlockToCode(Block block, bool ignoreChildren = false)
        {
            if (block == null)
                return null;

            if (!block.Enabled)
            {
                return ignoreChildren ? null : BlockToCode(block.GetNextBlock());
            }

            if (block.GetIsInsertionMarker())
            {
                if (ignoreChildren)
                    return null;

                var children = block.GetChildBlocks();
                return children == null || children.Count == 0 ? null : BlockToCode(children[0], false);
            }

            var prefixCode = block.GeneratePrefixCode();
            var code       = block.GenerateCode();
            var suffixCode = block.GenerateSuffixCode();

            if (prefixCode == null && code == null && suffixCode == null)
                return null;

            if (prefixCode == null) prefixCode = string.Empty;
            if (code       == null) code       = string.Empty;
            if (suffixCode == null) suffixCode = string.Empty;

            // An Order from a block without an output means it produced value code where statement
            // text is required.
            if (code.Order.HasValue && !block.HasOutput)
                throw new BlockException($"Expecting string from statement block: { block.TypeName }");

            var nextCode = (!ignoreChildren && block.HasNextStatement) ? BlockToCode(block.NextStatementConnection.TargetBlock) : null;
            var text     = (string)prefixCode + (string)code + (string)suffixCode + (string)(nextCode ?? string.Empty);

            return code.Order.HasValue ? (text, code.Order.Value) : text;
        }

        /// <summary>
        /// Returns null for an empty input so that callers can substitute a default. Parentheses
        /// are added when outer &lt;= inner: outer 3 with inner 5 gives (text), outer 5 with inner
        /// 3 stays bare, and equal orders are wrapped unless both are 0 or both are 99.
        /// </summary>
        public string ValueToCode(Block block, string name, Order outerOrder)
        {
            var target = block.GetInputTargetBlock(name);

            if (target == null)
                return null;

            var tuple = BlockToCode(target);

            if (tuple == null || CodeInfoExtensions.IsEmpty(tuple))
                return null;

            if (tuple.Order == null)
                throw new BlockException($"Expecting tuple from value block: {target.TypeName}");

            var text  = tuple.Text;
            var order = tuple.Order.Value;

            var parens = false;
            var outer  = (int)outerOrder;
            var inner  = (int)order;

            if (outer <= inner)
            {
                if (outer == inner && (outer == 0 || outer == 99))
                    parens = false;
                else
                    parens = true;
            }

            if (parens)
                text = $"({text})";

            return text;
        }

        /// <summary>
        /// Returns null for an empty input; non-empty statement code is indented one level with
        /// Indent.
        /// </summary>
        public string StatementToCode(Block block, string name)
        {
            var target = block.GetInputTargetBlock(name);

            var code = BlockToCode(target);

            if (code == null)
                return null;

            if (code.Order.HasValue && target != null)
                throw new BlockException($"Expecting code from statement block: {target.TypeName}");

            if (!((CodeInfo)code).IsEmpty())
                code = PrefixLines(code, Indent);

            return code;
        }

        public string PrefixLines(string text)
        {
            return PrefixLines(text, Indent);
        }

        /// <summary>
        /// Once a line opens a Lua long bracket such as [[ or [==[ without closing it, the
        /// following lines are copied without the prefix, up to and including the closing one,
        /// because added spaces would become part of the string.
        /// </summary>
        public string PrefixLines(string text, string prefix)
        {
            var lines = text.Split('\n');
            var result = new StringBuilder();
            var multiline = false;
            var multilineEndToken = null as string;

            for (int index = 0; index < lines.Length; index++)
            {
                var line = lines[index];

                if (index > 0)
                {
                    result.Append('\n');
                }

                if (!multiline)
                {
                    var match = MultiLineStringOpen.Match(line);

                    if (match.Success)
                    {
                        // The match is two brackets plus the equals signs, so [==[ gives count 2
                        // and the close token ]==].
                        var count = match.Value.Length - 2;

                        multilineEndToken = $"]{new string('=', count)}]";

                        if (!line.Substring(match.Index + match.Length).Contains(multilineEndToken))
                        {
                            multiline = true;
                        }
                    }

                    // The empty piece after a final newline gets no prefix, so a\nb\n gets the
                    // prefix before a and before b, with no trailing spaces.
                    if (index < lines.Length - 1 || line.Length > 0)
                    {
                        result.Append(prefix);
                    }
                }
                else
                {
                    if (line.Contains(multilineEndToken))
                    {
                        multiline = false;
                    }
                }

                result.Append(line);
            }

            return result.ToString();
        }

        public string AddContinueLabel(string text)
        {
            if (text != null && text.Contains(Constants.ContinueStatement))
            {
                text += "   ::continue::\n";
            }

            return text;
        }

        /// <summary>
        /// Backslashes are doubled first so that the escapes added afterwards are not doubled
        /// again; null gives '', and it's gives 'it\'s'.
        /// </summary>
        public string Quote(string text)
        {
            // Escape backslashes and line breaks.
            text = (text ?? string.Empty).Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

            // Escape with backslashes.
            text = text.Replace("'", "\\'");

            return $"'{text}'";
        }

        /// <summary>
        /// String starts at '', Number at 0 and Boolean at false; any other type is declared
        /// without a value, so it starts as nil.
        /// </summary>
        public string CreateVariablesDefinitionCode(Workspace workspace)
        {
            var variables = workspace.GetUsedVariables(false);
            var code = new StringBuilder();

            foreach (var variable in variables)
            {
                if (variable.Type == "String")
                {
                    code.Append("local ").Append(variable.Name).AppendLine(" = ''");
                }
                else if (variable.Type == "Number")
                {
                    code.Append("local ").Append(variable.Name).AppendLine(" = 0");
                }
                else if (variable.Type == "Boolean")
                {
                    code.Append("local ").Append(variable.Name).AppendLine(" = false");
                }
                else
                {
                    code.Append("local ").AppendLine(variable.Name);
                }
            }

            return code.ToString();
        }

        #endregion 

        #endregion 
    }
}
