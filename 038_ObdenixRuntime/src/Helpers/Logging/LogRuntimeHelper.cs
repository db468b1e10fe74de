/*
 * Fills in structured error details for log entries at Error or Fatal level and leaves other
 * levels untouched. AddLogDetails first attaches a fresh LogErrorDetails to the entry. It then
 * derives a cleaned message, the script excerpt and the position from ScriptHelper and the
 * exception's Data entries, a display name through ScriptLoggingHelper, and function and data flow
 * parameters through AddAdditionalParameters. Any exception during that work is swallowed, so the
 * entry keeps whatever details were set before the failure.
 */
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;
using System;
using System.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime.Helpers.Logging
{
    public class LogRuntimeHelper
    {

        public static void AddLogDetails(LogEntry logEntry)
        {
            var level = logEntry.Level;
            if (level is LogLevel.Error or LogLevel.Fatal)
            {
                var logErrorDetails = new LogErrorDetails();
                logEntry.ErrorDetails = logErrorDetails;

                try
                {
                    // Log Message
                    var message = (logEntry.Exception?.Message ?? logEntry.Message).ToSingleLine();
                    var splittedMessage = message.Split(':');
                    if (splittedMessage.Length > 1 && splittedMessage[0].StartsWith("function_script_"))
                    {
                        message = splittedMessage.Last().Trim();
                    }

                    logErrorDetails.Message = message;

                    // Script and Position
                    var errorPositionInfo = ScriptHelper.GetScriptErrorPositionInfo(logEntry.Exception);
                    logErrorDetails.Position = errorPositionInfo.DecoratedMessage;
                    var functionName = ScriptHelper.GetScriptErrorFunctionName(logEntry.Exception);

                    bool changedFunctionName = false;
                    // A script passed in the exception's Data under "Script" takes priority and is
                    // shown with all its lines. Otherwise the code is looked up by name, and its
                    // first and last lines are dropped.
                    var scriptFromDataException = logEntry.Exception?.Data?["Script"]?.ToString();
                    if (scriptFromDataException != null)
                    {
                        logErrorDetails.Script = ScriptLoggingHelper.FormatScript(scriptFromDataException, errorPositionInfo.AffectedLines);
                    }
                    else
                    {
                        var scriptId = logEntry.Exception?.Data?["ScriptId"]?.ToString();
                        // The name parsed from the exception wins over the "ScriptId" entry, so
                        // changedFunctionName is true only when a parsed name exists and differs
                        // from that id.
                        functionName ??= scriptId;
                        if (functionName.IsNotNullOrWhiteSpace())
                        {
                            changedFunctionName = functionName != scriptId;
                            var scriptHolder = InterpreterManager.Instance.GetScriptHolder(functionName);
                            logErrorDetails.Script = ScriptLoggingHelper.FormatScript(scriptHolder?.ScriptCode, errorPositionInfo.AffectedLines, true);
                        }
                    }

                    // Name
                    var controlDisplayName = logEntry.Exception?.Data?["ControlDisplayName"]?.ToString();
                    var dataFlowName = string.Empty;
                    logErrorDetails.Name = controlDisplayName ?? ScriptLoggingHelper.FormatScriptEvent(functionName, ref dataFlowName);

                    // Additional parameters
                    AddAdditionalParameters(functionName, dataFlowName, logErrorDetails);

                    // When the name came from the exception rather than the script id, the display
                    // name becomes the function name without its "function_script_" prefix. This
                    // overrides the control or event name set above.
                    if (changedFunctionName)
                    {
                        if (logErrorDetails.ErrorParameters.TryGetValue("FunctionName", out var fn))
                        {
                            if (fn is string fnStr)
                                logErrorDetails.Name = fnStr;
                        }
                    }

                    // LogErrorType
                    logErrorDetails.Type = logErrorDetails.Script != null || logErrorDetails.Position != null ? LogErrorType.Event : logErrorDetails.Type;

                    // A field access error is replaced by a more specific message when checking
                    // the script's data accesses against the current data elements finds a
                    // problem.
                    if (logErrorDetails.Message.StartsWith("cannot access field ", StringComparison.OrdinalIgnoreCase))
                    {
                        var dataAccessErrorString = ScriptLoggingHelper.ValidateDataAccesses(ScriptDataAccessHelper.ExtractDataAccesses(logErrorDetails.Script));
                        if (dataAccessErrorString.IsNotNullOrWhiteSpace())
                        {
                            logErrorDetails.Message = dataAccessErrorString;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }


        /// <summary>
        /// Strips the "function_script_" prefix, so "function_script_onLoad" is stored as "onLoad";
        /// null and other names are stored unchanged.
        /// </summary>
        private static void AddAdditionalParameters(string functionName, string dataFlowName, LogErrorDetails logErrorDetails)
        {
            var fName = functionName;
            if (!string.IsNullOrEmpty(functionName) && functionName.StartsWith("function_script_"))
            {
                fName = functionName[("function_script_".Length)..];
            }

            logErrorDetails.ErrorParameters.Add("FunctionName", fName);
            logErrorDetails.ErrorParameters.Add("DataFlowName", dataFlowName);
        }
    }
}
