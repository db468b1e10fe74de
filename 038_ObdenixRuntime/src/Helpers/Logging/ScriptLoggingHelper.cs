/*
 * Turns script source and generated script names into readable error text for the runtime's error
 * logs. FormatScript normalises a script and passes it to ExtractScriptErrorSection, which cuts
 * out the affected lines. FormatScriptEvent maps generated names for data element events and data
 * flow steps to a sentence, using GetDataFlowStepTypeName to find the step's query call.
 * ValidateDataAccesses checks script data accesses against the data elements of the current page's
 * viewer engine. These lookups read RuntimePage.Current, so they need a current page with a loaded
 * engine.
 */
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Helpers.Logging
{
    public class ScriptLoggingHelper
    {
        /// <summary>
        /// Returns null for a null script. Blank lines are dropped before the affected line numbers
        /// are applied, so those numbers index only the remaining non-empty lines.
        /// </summary>
        public static string FormatScript(string inputScript, List<int> lineNumbers, bool removeFirstLastLines = false)
        {
            if (inputScript == null)
                return null;

            var splittedScript = inputScript.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (removeFirstLastLines && splittedScript.Length <= 2)
            {
                return string.Empty;
            }

            IEnumerable<string> scriptLines = removeFirstLastLines
                ? splittedScript.Skip(1).Take(splittedScript.Length - 2) // Skip the first and the last line
                : splittedScript; // Use all lines

            var returnScript = string.Join(Environment.NewLine, scriptLines);
            return ExtractScriptErrorSection(returnScript, lineNumbers);
        }

        /// <summary>
        /// Returns the whole script when there are no line numbers, three or more of them, or a
        /// start past the end. A single number picks that 1-based line and falls back to the last
        /// line when it is out of range.
        /// </summary>
        public static string ExtractScriptErrorSection(string script, List<int> lineNumbers)
        {
            // Split the script into lines, handling different newline conventions
            var lines = script.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            if (lineNumbers == null || lineNumbers.Count == 0)
            {
                return script;
            }
            else if (lineNumbers.Count == 1)
            {
                var lineNum = lineNumbers[0];
                if (lineNum > 0 && lineNum <= lines.Length)
                {
                    return lines[lineNum - 1];
                }

                return lines.Last();
            }
            else if (lineNumbers.Count == 2)
            {
                var beginLine = Math.Max(lineNumbers[0], 1);
                var endLine = Math.Max(lineNumbers[1], beginLine);

                if (beginLine > lines.Length)
                {
                    return script;
                }
                endLine = Math.Min(endLine, lines.Length);

                var codeLine = lines.Skip(beginLine - 1).Take(endLine - beginLine + 1);
                return string.Join(Environment.NewLine, codeLine);
            }

            return script;
        }

        /// <summary>
        /// Returns the input unchanged when it matches neither pattern or cannot be split. The ref
        /// argument is written only by the data flow branch.
        /// </summary>
        public static string FormatScriptEvent(string input, ref string returnDataFlowName)
        {
            if (input == null)
                return null;

            if (input.StartsWith("data__"))
            {
                // e_globalid_name
                string formattedInput = input[6..]; // Remove "data__"
                int firstUnderscore = formattedInput.IndexOf('_');
                int lastUnderscore = formattedInput.LastIndexOf('_');

                // For "data__e_Orders_change", the text between the first and last underscores,
                // "Orders", names the data source, and "change" becomes the event "Change". The
                // element's type picks the label, and an unknown source gives "Data source" with
                // an empty name.
                if (firstUnderscore >= 0 && lastUnderscore > firstUnderscore)
                {
                    string dataSourceName = formattedInput[(firstUnderscore + 1)..lastUnderscore];
                    string eventName = formattedInput[(lastUnderscore + 1)..];
                    eventName = char.ToUpper(eventName[0]) + eventName[1..];

                    var dataElement = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements
                        .FirstOrDefault(p => p.Name.Equals(dataSourceName, StringComparison.OrdinalIgnoreCase));

                    string dataSource = dataElement?.Name;
                    string type = dataElement switch
                    {
                        ObdenixListElement => "Variable list",
                        QueryListElement => "Dataflow",
                        _ => "Data source",
                    };

                    return $"{eventName} script of {type} {dataSource}";
                }
            }
            else if (input.StartsWith("dataflow__"))
            {
                // dataflow__Dataflow1___fn0__onOutput
                string formattedInput = input[("dataflow__").Length..]; // Remove "dataflow__"
                // Splitting on the triple underscore gives ["Dataflow1", "fn0__onOutput"]. The
                // name keeps only what follows its first underscore, so "Dataflow1", which has
                // none, stays whole.
                var currentDataflowNameList = formattedInput.Split(new[] { "___" }, StringSplitOptions.None);
                if (currentDataflowNameList.Length >= 2)
                {
                    var dataFlowNameTemp = currentDataflowNameList[0];
                    var stepNumberTemp = currentDataflowNameList[1];

                    var firstUnderscore = dataFlowNameTemp.IndexOf('_');
                    var dataFlowName = firstUnderscore >= 0 ? dataFlowNameTemp[(firstUnderscore + 1)..] : dataFlowNameTemp;
                    // "fn0__onOutput" becomes "0__onOutput" after removing "fn"; only the part
                    // before the event suffix is kept as the step number.
                    var stepNumber = stepNumberTemp.Replace("fn", "").Trim('_').Split('_')[0];
                    // If the step text is not an integer, int.Parse throws, and AddLogDetails
                    // catches the exception with the details set so far.
                    var stepType = GetDataFlowStepTypeName(dataFlowName, int.Parse(stepNumber));

                    var dataFlow = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements
                        .FirstOrDefault(p => p.Name.Equals(dataFlowName, StringComparison.OrdinalIgnoreCase))?.Name;

                    // The matching element's own spelling is preferred over the parsed name, which
                    // is kept when no element matches.
                    returnDataFlowName = dataFlow ?? dataFlowName;
                    return $"Error in Dataflow '{returnDataFlowName}': Issue encountered at Step {stepNumber} ({stepType}).";
                }
            }

            return input;
        }

        /// <summary>
        /// Scans the data flow's script lines for the tag "##fn{stepNumber}##" and returns the
        /// method called after "query." with its first letter capitalised, such as "Filter" for a
        /// tagged line calling query.filter(...). Tagged lines without such a call are passed over,
        /// and null is returned when none match or the data flow is missing.
        /// </summary>
        public static string GetDataFlowStepTypeName(string dataFlowName, int stepNumber)
        {
            // Get Code
            var dataflow = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements
                .Where(p => p is QueryListElement && p.Name.Equals(dataFlowName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault() as QueryListElement;
            var dataflowCode = dataflow?.Definition.Script?.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries);

            var searchString = $"##fn{stepNumber}##";
            if (dataflowCode != null)
            {
                // Search for the line containing searchString
                foreach (var line in dataflowCode)
                {
                    if (line.Contains(searchString))
                    {
                        // Extract the text after "query." and return it
                        int queryPrefixIndex = line.IndexOf("query.", StringComparison.OrdinalIgnoreCase);
                        if (queryPrefixIndex != -1)
                        {
                            int startIndex = queryPrefixIndex + "query.".Length;
                            int endIndex = line.IndexOf('(', startIndex); // Find where the function call starts

                            if (startIndex >= "query.".Length && endIndex > startIndex)
                            {
                                string queryElement = line.Substring(startIndex, endIndex - startIndex);
                                queryElement = char.ToUpper(queryElement[0]) + queryElement[1..];
                                return queryElement;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks each access in order and returns the first hard failure: a missing element, a
        /// non-list element when a column or index is used, an unknown column, or an integer index
        /// beyond the rows. For example, an index of 3 on a list of 3 rows fails, since it would
        /// need 4 rows.
        /// </summary>
        public static string ValidateDataAccesses(List<ScriptDataAccessHelper.DataAccess> scriptDataAccesses)
        {
            string returnString = null;
            foreach (var dataAccess in scriptDataAccesses)
            {
                var dataElement = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements
                    .Where(p => p != null && p.Name.Equals(dataAccess.DataListName, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

                if (dataElement == null)
                {
                    return $"Data Element '{dataAccess.DataListName}' not found.";
                }

                if (dataAccess.ColumnName.IsNullOrWhiteSpace() && dataAccess.IndexExpression.IsNullOrWhiteSpace())
                    continue;

                if (dataElement is not ListElement listElement)
                {
                    return $"List Element '{dataAccess.DataListName}' not found.";
                }

                var errorListType = dataElement switch
                {
                    ObdenixListElement => "Variable list",
                    QueryListElement => "Dataflow",
                    _ => "Data source",
                };

                if (!dataAccess.ColumnName.IsNullOrWhiteSpace() && !listElement.Columns.Any(p => p.Name.Equals(dataAccess.ColumnName, StringComparison.OrdinalIgnoreCase)))
                {
                    return $"Column '{dataAccess.ColumnName}' not found in {errorListType} '{dataAccess.DataListName}'.";
                }

                if (dataAccess.IndexExpression.IsNullOrWhiteSpace())
                    continue;

                if (dataAccess.IndexExpression != null && int.TryParse(dataAccess.IndexExpression, out var index))
                {
                    if (listElement.Items.Count >= index + 1)
                    {
                        continue;
                    }
                    else
                    {
                        return $"Index '{index}' is out of range in {errorListType} '{dataAccess.DataListName}'. " +
                               $"The list contains {listElement.Items.Count} rows, but you are trying to access an invalid index.";
                    }
                }

                // A non-integer index only records a message and the loop continues, so a later
                // hard failure replaces it. If none occurs, the last such message is returned;
                // null means every access passed.
                returnString = $"Invalid index '{dataAccess.IndexExpression}' provided for {errorListType} '{dataAccess.DataListName}'. " +
                               $"The list contains {listElement.Items.Count} rows. Please ensure the index is a valid integer within this range.";
            }

            return returnString;
        }
    }
}
