/*
 * Scans Lua source as text, without parsing it, to find which fields under the data table a script
 * changes or only reads. The code is flattened to one line: blank and comment lines are dropped,
 * spaces around '=', '.' and '..' are tightened and the contents of quoted strings are emptied.
 * Sources passed to query.addSource are then taken as modified. Each remaining 'data.' occurrence
 * is cut into a path, and the first stop character in it decides between Modifying, Index or
 * nothing. The manager uses the resulting Variable list to link scripts that modify the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obdenix.Runtime.Scripting
{
    public static class LuaScriptHelper
    {
        /// <summary>
        /// An array because string.Split takes an array of separators; only the first element is
        /// used anywhere.
        /// </summary>
        private static readonly string[] _dataSpliter = new[] { "data." };

        /// <summary>
        /// SingleLine comment start like in Lua ('--' double minus sign).
        /// </summary>
        private const string SingleLineCommentStart = "--";

        /// <summary>
        /// Group Start and End comments start like in Lua ('--[[' double minus sign and brackts).
        /// </summary>
        private const string GroupCommentStart = "--[[";

        /// <summary>
        /// Group Start and End comments end like in Lua (']]' two brackts).
        /// </summary>
        private const string GroupCommentEnd = "]]";

        /// <summary>
        /// Lua tokens.
        /// </summary>
        private static readonly List<char> _luaTokens = new List<char>
        {
            '+',
            '-',
            '*',
            '/',
            '%',
            '^',
            '#',
            '=',
            '~',
            '<',
            '>',
            '(',
            ')',
            '{',
            '}',
            '[',
            ']',
            ';',
            ':',
            ',',
            '.'
        };

        /// <summary>
        /// Method goes through Lua code provided as a string, examines each line of code and returns variables modified by passed code.
        /// </summary>
        /// <param name="scriptCode">Lua code.</param>
        /// <returns>List of variables that are modified (changed) by Lua code.</returns>
        public static List<Variable> GetModifiedAndIndexingCustomVariables(string scriptCode)
        {
            // Example: 'data.a = "x y"' becomes 'data.a=""'; the space replacements run before
            // string contents are cut, and ' .. ' becomes one space so a concatenation does not
            // glue two names.
            var scriptStringWithoutSpacesCommentsAndStrings =
                    ReplaceStringWithString(
                        RemoveSpacesAndCommentedCodes(scriptCode)
                            .Replace(" .. ", " ")
                            .Replace(" =", "=")
                            .Replace("= ", "=")
                            .Replace(" .", ".")
                            .Replace(". ", ".")
                        );

            // Example: 'data.a=1 data.b.add(x)' gives the paths 'a=1 ' and 'b.add(x)'.
            var variablesPaths = GetVariablePaths(scriptStringWithoutSpacesCommentsAndStrings);
            var variables = new List<Variable>();

            // Data flow entries go in first, so a path giving the same name and action is not
            // added a second time.
            var dataFlowVariables = GetDataFlowVariables(scriptStringWithoutSpacesCommentsAndStrings);
            variables.AddRange(dataFlowVariables);
            foreach (var variablePath in variablesPaths)
            {
                Variable variable = GetVariable(variablePath);

                //variable is null if checking reaches cusom variable comparation instruction
                if (variable != null && !IsVariableExists(variables, variable))
                {
                    variables.Add(variable);
                }
            }

            return variables;
        }

        private static string RemoveSpacesAndCommentedCodes(string scriptString)
        {           
            var scriptStringWithoutSpaces = "";

            // Accepts CRLF, CR and LF line ends.
            var scriptLines = Regex.Split(scriptString, "\r\n|\r|\n");

            var wasGroupCommentStartFounded = false;
            // Blank lines are dropped before comment state is tracked, so they never start or end
            // a block.
            var scriptLinesWithoutBlanks = scriptLines.Where(a => !string.IsNullOrWhiteSpace(a)).ToArray();

            foreach (var line in scriptLinesWithoutBlanks)
            {
                // Runs of whitespace become one space, which the later replacements rely on: 'a  =
                // 1' becomes 'a = 1' and then 'a=1'.
                var lineWithoutSpaces = Regex.Replace(line, @"\s+", " ");
                lineWithoutSpaces = lineWithoutSpaces.Trim(' ');

                // Inside a block comment every line is skipped, including the one ending in ']]'
                // that closes it.
                if (wasGroupCommentStartFounded)
                {
                    if (lineWithoutSpaces.EndsWith(GroupCommentEnd, System.StringComparison.OrdinalIgnoreCase))
                    { 
                        wasGroupCommentStartFounded = false;
                    }

                    continue;
                }
                
                // Only whole lines starting with '--' are dropped; a comment after code on the
                // same line stays in the text.
                if (!lineWithoutSpaces.StartsWith(SingleLineCommentStart, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Lines are joined with one space into a single line; 'x=1', '--[[ a', 'b ]]',
                    // 'y=2' gives 'x=1 y=2'.
                    scriptStringWithoutSpaces += " " + lineWithoutSpaces;
                }

                // A '--[[' line that also ends in ']]' is a one-line block, so no state is set for
                // it.
                if (lineWithoutSpaces.StartsWith(GroupCommentStart, System.StringComparison.OrdinalIgnoreCase) && !lineWithoutSpaces.EndsWith(GroupCommentEnd, System.StringComparison.OrdinalIgnoreCase))
                {
                    wasGroupCommentStartFounded = true;
                }
            }

            scriptStringWithoutSpaces = scriptStringWithoutSpaces.Trim(' ');

            return scriptStringWithoutSpaces;
        }


        /// <summary>
        /// The input is cut at every space, so "query.addSource(data.x)" must hold no space inside,
        /// apart from one right after "(", to be matched.
        /// </summary>
        private static List<Variable> GetDataFlowVariables(string scriptStringWithoutString)
        {
            // Example: 'query.addSource( data.orders)' becomes 'query.addSource(data.orders)',
            // which yields a Modifying variable named orders.
            string[] lines = scriptStringWithoutString.Replace("( ", "(").Split(' ');
            var variables = new List<Variable>();

            foreach (var line in lines)
            {
                if (line.ToLower().StartsWith("query.addSource(", StringComparison.OrdinalIgnoreCase))
                {
                    var source = line.Split(new[] { "query.addSource(" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    if (source.StartsWith(_dataSpliter[0], StringComparison.OrdinalIgnoreCase))
                    {
                        // The 'data.' prefix is optional, so query.addSource(orders) names the
                        // same variable.
                        source = source.Substring(_dataSpliter[0].Length);
                    }

                    // Names are lower-cased as in GetVariable, so 'Orders' and 'orders' count as
                    // one variable.
                    var variable = new Variable(source.TrimEnd(')').ToLower(), VariableActionType.Modifying);
                    if (variable != null && !IsVariableExists(variables, variable))
                    {
                        variables.Add(variable);
                    }
                }
            }

            return variables;
        }

        private static bool IsVariableExists(List<Variable> variables, Variable variableToCheck)
        {
            // Two variables match only when both name and action agree.
            return variables.FirstOrDefault(a => a.Name == variableToCheck.Name && a.ActionType == variableToCheck.ActionType) != null;
        }

        /// <summary>
        /// Method goes throug string provided as a parameter and deletes strings that are betwen two quotation marks in string. 
        /// </summary>
        /// <param name="scriptString">String to delete strings from.</param>
        /// <returns>String without strings.</returns>
        private static string ReplaceStringWithString(string scriptString)
        {
            // Finds an opening quote, then the next quote of the same kind, and cuts what lies
            // between, leaving an empty pair; the other quote kind inside is ignored, so "it's"
            // becomes "".
            char activeQuote = '\0';
            var quote = '\"';
            var singleQuote = '\'';
            var quotationMarkIndex = -1;
            var shouldStartCheck = false;

            for (int i = 0; i < scriptString.Length; i++)
            {
                char symbol = scriptString[i];

                if (!shouldStartCheck)
                {
                    if (symbol == quote)
                    {
                        shouldStartCheck = true;
                        activeQuote = quote;
                    }
                    else if (symbol == singleQuote)
                    {
                        shouldStartCheck = true;
                        activeQuote = singleQuote;
                    }
                    else
                    {
                        continue;
                    }
                }

                if (symbol == activeQuote && quotationMarkIndex == -1)
                {
                    quotationMarkIndex = i;
                }
                else if (symbol == activeQuote && quotationMarkIndex != -1)
                {
                    // Adjacent quotes already form an empty string, so nothing is cut and the scan
                    // resumes after them.
                    if (i - quotationMarkIndex == 1)
                    {
                        activeQuote = '\0';
                        quotationMarkIndex = -1;
                        shouldStartCheck = false;
                        continue;
                    }

                    var index = quotationMarkIndex + 1;
                    var count = i - quotationMarkIndex - 1;

                    // Example: in 'a="xyz"' the quotes sit at 2 and 6, so three characters from
                    // index 3 are removed, giving 'a=""'.
                    scriptString = scriptString.Remove(index, count);

                    // After the cut the closing quote sits at index, and the loop's increment
                    // moves past it, so it is not read as a new opening quote.
                    i = index;
                    activeQuote = '\0';
                    quotationMarkIndex = -1;
                    shouldStartCheck = false;
                }
            }

            return scriptString;
        }
        
        private static List<string> GetVariablePaths(string line)
        {
            // Matches preceded by a letter, digit or underscore are dropped next, so 'mydata.x' or
            // 'my_data.x' is not taken as the data table.
            List<int> symbolIndexes = line.AllNonAdjacentIndexesOf(_dataSpliter[0]);
            symbolIndexes.RemoveAll(idx => idx > 0 && (char.IsLetterOrDigit(line[idx - 1]) || line[idx - 1] == '_'));
            var variablesPaths = new List<string>();

            for (int i = 0; i < symbolIndexes.Count; i++)
            {
                if (i == symbolIndexes.Count - 1)
                {
                    // The last match runs to the end of the text and the others stop where the
                    // next match starts; splitting on 'data.' then drops the prefix.
                    variablesPaths.Add(line.Substring(symbolIndexes[i], line.Length - symbolIndexes[i]).Split(_dataSpliter, StringSplitOptions.RemoveEmptyEntries)[0]);
                }
                else
                {
                    variablesPaths.Add(line.Substring(symbolIndexes[i], symbolIndexes[i + 1] - symbolIndexes[i]).Split(_dataSpliter, StringSplitOptions.RemoveEmptyEntries)[0]);
                }
            }

            return variablesPaths;
        }

        private static Variable GetVariable(string variablePath)
        {
            string variableName = string.Empty;

            int currIndex = 0;
            // Reads the name up to the first Lua token or space, lower-casing it, and lets that
            // character decide: 'Orders.add(x)' gives orders as Modifying, 'a[1]' gives a as
            // Index, and 'a ' or 'a~=b' gives null.
            foreach (char symbol in variablePath)
            {
                bool isSymbolLuaToken = _luaTokens.Contains(symbol);
                bool isOneWordName = symbol != ' ';

                if (!isSymbolLuaToken && isOneWordName)
                {
                    variableName += char.ToLower(symbol);
                }
                else
                {
                    if (symbol == ' ')
                    {
                        //It means that we found custom variables comparison - there is no need to check and register this variable
                        return null;
                    }
                    else if (symbol == '=')
                    {
                        // The rest from '=' onwards tells an assignment from a comparison.
                        VariableActionType actionType = GetVariableActionAfterEqual(variablePath.Substring(currIndex, variablePath.Length - currIndex));

                        if (actionType == VariableActionType.Unknown)
                        {
                            //It means that we found custom variables comparison - there is no need to check and register this variable
                            return null;
                        }

                        return new Variable(variableName, actionType);
                    }
                    else if (symbol == '.')
                    {
                        VariableActionType actionType = GetVariableActionAfterPoint(variablePath.Substring(currIndex, variablePath.Length - currIndex));

                        return new Variable(variableName, actionType);
                    }
                    else if (symbol == '[')
                    {
                        VariableActionType actionType = GetVariableActionAfterBracket(variablePath.Substring(currIndex, variablePath.Length - currIndex));

                        return new Variable(variableName, actionType);
                    }

                    // Any other token, such as ')' or '~', means the path is neither an assignment
                    // nor an access this scan tracks.
                    return null;
                }

                currIndex++;
            }

            // A path with no token or space, such as a bare 'a' at the end of the text, gives no
            // variable.
            return null;
        }

        private static VariableActionType GetVariableActionAfterPoint(string codePath)
        {
            // Only these method calls count as changing the variable; any other member access,
            // such as '.count', is Index.
            if (codePath.StartsWith(".clear(", StringComparison.OrdinalIgnoreCase) || 
                codePath.StartsWith(".add(", StringComparison.OrdinalIgnoreCase)||
                codePath.StartsWith(".sortasc(", StringComparison.OrdinalIgnoreCase) ||
                codePath.StartsWith(".sortdesc(", StringComparison.OrdinalIgnoreCase) ||
                codePath.StartsWith(".remove(", StringComparison.OrdinalIgnoreCase) ||
                codePath.StartsWith(".reload(", StringComparison.OrdinalIgnoreCase))
            {
                return VariableActionType.Modifying;
            }

            return VariableActionType.Index;
        }

        private static VariableActionType GetVariableActionAfterBracket(string codePath)
        {
            // Bracket access counts as reading even when assigned to, so 'data.a[1]=2' gives a as
            // Index.
            return VariableActionType.Index;
        }

        private static VariableActionType GetVariableActionAfterEqual(string codePath)
        {
            // An '=' at the very end of the text counts as an assignment.
            if (codePath.Length == 1)
            {
                return VariableActionType.Modifying;
            }

            var currIndex = 0;
            foreach (char symbol in codePath)
            {
                currIndex++;

                // Only the second character matters: '=1' is Modifying, while '==1' is Unknown,
                // which GetVariable turns into null.
                if (currIndex == 2)
                {
                    if (symbol != '=')
                    {
                        return VariableActionType.Modifying;
                    }

                    return VariableActionType.Unknown;
                }
            }

            return VariableActionType.Unknown;
        }
    }
}
