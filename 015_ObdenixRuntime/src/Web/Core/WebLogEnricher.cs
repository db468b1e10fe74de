/*
 * Fills the ErrorDetails of Error and Critical log entries from the entry's exception and message,
 * leaving other levels untouched. Enrich builds a single-line message, asks ScriptHelper for the
 * error position and function name, and falls back to exception Data entries for the script id,
 * text and control name. FormatScriptEvent turns recognised script ids into readable names, using
 * FindElement to look up runtime data elements, and reports a dataflow name back through a ref
 * parameter.
 */
using Obdenix.Common.Logging;
using System;
using System.Linq;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Extracts the structured LogErrorDetails needed for Error/Critical entries:
    /// Message, Script and Position from ScriptHelper's positioning info, and a
    /// readable Name for the script that raised the error.
    /// </summary>
    public static class WebLogEnricher
    {
        private const string FunctionPrefix = "function_script_";

        public static void Enrich(LogEntry entry)
        {
            switch (entry.Level)
            {
                case LogLevel.Error:
                case LogLevel.Critical:
                    break;
                default:
                    return;
            }

            // ErrorDetails is attached before the try block, so an entry gets one even if
            // enrichment fails partway, keeping the fields already set.
            var errorDetails = entry.ErrorDetails ?? new LogErrorDetails();
            entry.ErrorDetails = errorDetails;

            try
            {
                // `??` short-circuits - avoids building entry.Message when an exception exists.
                var rawMessage = (entry.Exception?.Message ?? entry.Message ?? string.Empty).ToSingleLine();
                var colonParts = rawMessage.Split(':');
                // Only messages that begin with the function prefix are trimmed:
                // function_script_calc:12: attempt to index nil becomes attempt to index nil,
                // while other messages with colons stay whole.
                if (colonParts.Length > 1 && colonParts[0].StartsWith(FunctionPrefix, StringComparison.Ordinal))
                {
                    rawMessage = colonParts.Last().Trim();
                }

                errorDetails.Message = rawMessage;

                var (positionString, _, _, _) = ScriptHelper.GetScriptErrorPositionInfo(entry.Exception);
                errorDetails.Position = positionString;


                var scriptId = ScriptHelper.GetScriptErrorFunctionName(entry.Exception)
                               ?? entry.Exception?.Data?["ScriptId"]?.ToString();
                var scriptText = entry.Exception?.Data?["Script"]?.ToString();
                if (scriptText != null) errorDetails.Script = scriptText;

                var nameRaw = entry.Exception?.Data?["ControlDisplayName"]?.ToString();
                string dataFlowName = string.Empty;
                // A ControlDisplayName in the exception Data wins over the name derived from the
                // script id, and then DataFlowName stays empty.
                errorDetails.Name = nameRaw ?? FormatScriptEvent(scriptId, ref dataFlowName);
                errorDetails.ErrorParameters["FunctionName"] = StripFunctionPrefix(scriptId);
                errorDetails.ErrorParameters["DataFlowName"] = dataFlowName;
                // The entry is typed as a script error only when script text or a position was
                // found.
                if (errorDetails.Script != null || errorDetails.Position != null)
                    errorDetails.Type = LogErrorType.Script;
            }
            catch
            {
                // Enrichment must never throw into Log.Error(); underlying entry keeps standard fields.
            }
        }

        private static string StripFunctionPrefix(string functionName)
        {
            // For example function_script_calc becomes calc; null, empty or unprefixed names pass
            // through.
            if (!string.IsNullOrEmpty(functionName) && functionName.StartsWith(FunctionPrefix, StringComparison.Ordinal))
                return functionName.Substring(FunctionPrefix.Length);
            return functionName;
        }

        /// <summary>
        /// Turns a script id into a readable name: `data__..._{control}_{eventKind}` becomes
        /// `{EventKind} script of {kind} {name}`, `dataflow__{index}_{name}___fn{step}` becomes a dataflow step message.
        /// Any other id passes through unchanged.
        /// </summary>
        private static string FormatScriptEvent(string input, ref string returnDataFlowName)
        {
            if (input == null) return null;

            if (input.StartsWith("data__", StringComparison.Ordinal))
            {
                var rest = input.Substring("data__".Length);
                var firstUnderscore = rest.IndexOf('_');
                var lastUnderscore = rest.LastIndexOf('_');
                // Example: data__x_Temp_changed leaves rest x_Temp_changed, so the control name is
                // Temp, the text between the first and last underscore with inner underscores
                // kept, and the event kind is changed. Without two distinct underscores the id
                // passes through unchanged.
                if (firstUnderscore >= 0 && lastUnderscore > firstUnderscore)
                {
                    var controlName = rest.Substring(firstUnderscore + 1, lastUnderscore - firstUnderscore - 1);
                    var eventKind = rest.Substring(lastUnderscore + 1);
                    // Capitalizes only the first letter, so changed becomes Changed.
                    if (eventKind.Length > 0) eventKind = char.ToUpper(eventKind[0]) + eventKind.Substring(1);
                    var element = FindElement(controlName);
                    // QueryListElement is tested first, so its order relative to
                    // ObdenixListElement matters if one derives from the other.
                    var kindLabel = element is Obdenix.Runtime.QueryListElement ? "Dataflow"
                                  : element is Obdenix.Runtime.ObdenixListElement ? "Variable list"
                                  : "Data source";
                    // With no matching element the kind falls to Data source and the raw control
                    // name is used, giving Changed script of Data source Temp.
                    return $"{eventKind} script of {kindLabel} {element?.Name ?? controlName}";
                }
            }
            else if (input.StartsWith("dataflow__", StringComparison.Ordinal))
            {
                // dataflow__<index>_<fieldName>___fn<step>
                var inner = input.Substring("dataflow__".Length);
                // Example: dataflow__3_Orders___fn2 has inner 3_Orders___fn2, which splits into
                // 3_Orders and fn2; the name after the first underscore is Orders and the step is
                // 2.
                var sep = inner.Split(new[] { "___" }, StringSplitOptions.None);
                if (sep.Length >= 2)
                {
                    var indexAndField = sep[0];
                    var step = sep[1];
                    var underscorePos = indexAndField.IndexOf('_');
                    var dataflowName = underscorePos >= 0 ? indexAndField.Substring(underscorePos + 1) : indexAndField;
                    var stepFlat = step.Replace("fn", string.Empty).Trim('_');
                    var element = FindElement(dataflowName);
                    // The caller's DataFlowName is set only on this branch, preferring the
                    // element's own name casing.
                    returnDataFlowName = element?.Name ?? dataflowName;
                    return $"Error in Dataflow '{returnDataFlowName}': Issue encountered at Step {stepFlat}.";
                }
            }

            return input;
        }

        private static global::Obdenix.Runtime.DataElement FindElement(string name)
        {
            var root = global::Obdenix.Runtime.RuntimeApplication.Current;
            if (root == null) return null;
            var data = root.Data;
            if (data == null) return null;
            var elements = data.Elements;
            if (elements == null) return null;
            // Names match ignoring case; a missing application, data or element list gives null.
            return elements.FirstOrDefault(element => element?.Name.Equals(name, StringComparison.OrdinalIgnoreCase) == true);
        }
    }
}
