using MoonSharp.Interpreter;
using Obdenix.Runtime.Scripting;
using Obdenix.Runtime.SessionRecording;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// A static helper class with methods supporting various script functionalities.
    /// </summary>
    public static class ScriptHelper
    {
        #region Public static methods

        /// <summary>
        /// Wrap the <paramref name="text"/> in the data elements script code block.
        /// </summary>
        /// <param name="text">The text to wrap.</param>
        /// <returns>The wrapped text as script block.</returns>
        public static string MakeCode(string text)
        {
            if (text == null)
            {
                // A null text still yields an empty code block, so callers always get a
                // well-formed "#{...}#" wrapper.
                return "#{}#";
            }

            return "#{" + text + "}#";
        }

        /// <summary>
        /// Evaluate if <paramref name="text"/> contains code or parameter block.
        /// </summary>
        /// <param name="text">The <see cref="string"/> to evaluate.</param>
        /// <returns><c>true</c> if <paramref name="text"/> contains code or parameter block, <c>false</c> otherwise.</returns>
        public static bool ContainsCodeOrParameter(string text)
        {
            if (text == null)
            {
                return false;
            }

            return ContainsCode(text) || ContainsParameter(text);
        }

        /// <summary>
        /// Evaluate if <paramref name="text"/> contains a code block.
        /// </summary>
        /// <param name="text">The <see cref="string"/> to evaluate.</param>
        /// <returns><c>true</c> if <paramref name="text"/> contains a code block, <c>false</c> otherwise.</returns>
        public static bool ContainsCode(string text)
        {
            if (text == null)
            {
                return false;
            }

            // A text counts as code when it has a "#{" followed later by a "}#", anywhere in the
            // text, so "#{}#" is the shortest match.
            var start = text.IndexOf("#{", StringComparison.Ordinal);
            return start >= 0 && text.IndexOf("}#", start + 2, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Evaluate if <paramref name="text"/> contains a parameter block.
        /// </summary>
        /// <param name="text">The <see cref="string"/> to evaluate.</param>
        /// <returns><c>true</c> if <paramref name="text"/> contains a parameter block, <c>false</c> otherwise.</returns>
        public static bool ContainsParameter(string text)
        {
            // Matches "#[name]#" where the name has at least one character and contains no
            // whitespace and no square brackets, so "#[]#" and "#[a b]#" are not parameters.
            const string regexParameterBlock = @"#\[[^\s\[\]]+\]#";
            // Unlike ContainsCode, this method has no null check; Regex.IsMatch throws
            // ArgumentNullException on a null text.
            return System.Text.RegularExpressions.Regex.IsMatch(text, regexParameterBlock);
        }

        /// <summary>
        /// Add the <paramref name="script"/> as function with the given name to the script engine asynchronously and return the script function name.
        /// </summary>
        /// <param name="nameFormat">The name format of the script function name.</param>
        /// <param name="nameParts">The name parts of the script function name.</param>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="script">The script.</param>
        /// <param name="refFuncName">The function name to reference on session recording (if necessary).</param>
        /// <returns></returns>
        public static async Task<string> AddScriptAsync(string nameFormat, string[] nameParts, string[] parameterNames, string script, string refFuncName = null)
        {
            // The throwing overload of CheckAccess is used, so adding a script without script
            // evaluator access fails instead of silently returning.
            RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);

            // Create name of the script function to add.
            string scriptFuncName = GetFuncName(nameFormat, nameParts ?? []);

            // Create the script function code regarding to the given parameters.
            string scriptFuncCode = GetFuncCode(scriptFuncName, parameterNames, script);

            // Register the script.
            SessionRecorder.RegisterScript(scriptFuncName, nameFormat, nameParts);

            // Add the script function to the script engine.
            try
            {
                await RuntimeApplication.Current.ScriptEvaluator.AddScriptAsync(scriptFuncName, scriptFuncCode).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The generated function name is attached to the exception so callers can tell
                // which script failed. Data.Add throws if the key is already present on that
                // exception.
                ex.Data.Add("ScriptFuncName", scriptFuncName);
                // A bare throw keeps the original stack trace.
                throw;
            }
            return scriptFuncName;
        }

        /// <summary>
        /// Add the <paramref name="script"/> as function with the given name to the script engine and return the script function name.
        /// </summary>
        /// <param name="nameFormat">The name format of the script function name.</param>
        /// <param name="nameParts">The name parts of the script function name.</param>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="script">The script.</param>
        /// <param name="refFuncName">The function name to reference on session recording (if necessary).</param>
        /// <returns></returns>
        public static string AddScript(string nameFormat, string[] nameParts, string[] parameterNames, string script, string refFuncName = null)
        {
            // Synchronous twin of AddScriptAsync; keep the two in step when changing either.
            RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);

            // Create name of the script function to add.
            string nameOfScriptFuncToAdd = GetFuncName(nameFormat, nameParts ?? []);

            // Create the script function code regarding to the given parameters.
            string scriptFuncCodeToAdd = GetFuncCode(nameOfScriptFuncToAdd, parameterNames, script);

            // Register the script.
            SessionRecorder.RegisterScript(nameOfScriptFuncToAdd, nameFormat, nameParts);

            // Add the script function to the script engine.
            try
            {
                RuntimeApplication.Current.ScriptEvaluator.AddScript(nameOfScriptFuncToAdd, scriptFuncCodeToAdd);
            }
            catch (Exception ex)
            {
                // The generated function name is attached to the exception so callers can tell
                // which script failed. Data.Add throws if the key is already present on that
                // exception.
                ex.Data.Add("ScriptFuncName", nameOfScriptFuncToAdd);
                throw;
            }
            return nameOfScriptFuncToAdd;
        }

        /// <summary>
        /// Add the <paramref name="script"/> as script function for the given data element to the script engine and return the script function name.
        /// </summary>
        /// <param name="dataElementTypeName">The data element's type name for which the script handler should be created.</param>
        /// <param name="dataElementName">The data element's name for which the script handler should be created.</param>
        /// <param name="script">The script.</param>
        /// <returns></returns>
        public static Task<string> AddScriptForDataElement(string dataElementTypeName, string dataElementName, string script)
        {
            return AddScriptAsync(
                nameFormat: "Data: {0} {1}",
                nameParts: new string[] { dataElementTypeName, dataElementName },
                parameterNames: null,
                script: script);
        }

        /// <summary>
        /// Add the <paramref name="script"/> with <paramref name="parameterNames"/> as script function for the given data element to the script engine and return the script function name.
        /// </summary>
        /// <param name="dataElementTypeName"></param>
        /// <param name="dataElementName"></param>
        /// <param name="parameterNames"></param>
        /// <param name="script"></param>
        /// <returns></returns>
        public static Task<string> AddScriptForDataElement(string dataElementTypeName, string dataElementName, string[] parameterNames, string script)
        {
            return AddScriptAsync(
                nameFormat: "Data: {0} {1}",
                nameParts: new string[] { dataElementTypeName, dataElementName },
                parameterNames: parameterNames,
                script: script);
        }

        /// <summary>
        /// Add the <paramref name="script"/> as script function for the given data element to the script engine and return the script function name.
        /// </summary>
        /// <param name="dataElementTypeName">The data element's type name for which the script handler should be created.</param>
        /// <param name="dataElementName">The data element's type name for which the script handler should be created.</param>
        /// <param name="extraNamePart">The extra name part of the script.</param>
        /// <param name="script">The script.</param>
        /// <returns></returns>
        public static Task<string> AddScriptForDataElement(string dataElementTypeName, string dataElementName, string extraNamePart, string[] parameterNames, string script)
        {
            return AddScriptAsync(
                nameFormat: "Data: {0} {1} {2}",
                nameParts: new string[] { dataElementTypeName, dataElementName, extraNamePart },
                parameterNames: parameterNames,
                script: script);
        }

        /// <summary>
        /// Add the <paramref name="script"/> as event function for the given data element to the script engine and
        /// return the script function name.
        /// </summary>
        /// <param name="dataElementTypeName">The data element's type name for which the script handler should be created.</param>
        /// <param name="dataElementName">The data element's name for which the script handler should be created.</param>
        /// <param name="eventName">The name of the event for which the event handler should be created.</param>
        /// <param name="script">The script.</param>
        /// <param name="eventArgName">The name of the event argument which should be passed to this handler.</param>
        /// <returns></returns>
        public static Task<string> AddScriptForDataElementEvent(string dataElementTypeName, string dataElementName, string eventName, string script, string? eventArgName = null)
        {
            // An event function only gets a parameter when an argument name is given; otherwise it
            // is generated with an empty parameter list.
            string[]? parameterNames = !string.IsNullOrEmpty(eventArgName) ? [eventArgName!] : null;

            return AddScriptAsync(
                nameFormat: "Data: {0} {1} {2}",
                nameParts: new string[] { dataElementTypeName, dataElementName, eventName },
                parameterNames: parameterNames,
                script: script);
        }

        /// <summary>
        /// Add the <paramref name="script"/> as script query function for the given <paramref name="queryElementName"/> and 
        /// <paramref name="queryElementTypeName"/> to the script engine and return the query functions name.
        /// </summary>
        /// <param name="queryElementTypeName">The query element's type name for which the script handler should be created.</param>
        /// <param name="queryElementName">The query element's name for which the script handler should be created.</param>
        /// <param name="parameterNames">The current parameter names. A additional parameter 'query' whith the value of the BD- oder XQL-query result will be added by this method.</param>
        /// <param name="script">The script.</param>
        /// <param name="refFuncName">The function name to reference to. See <seealso cref="SessionRecorder"/> for further information.</param>
        /// <returns>The recorded script function name.</returns>
        public static Task<string> AddScriptForQueryElement(string queryElementTypeName, string queryElementName, string[] parameterNames, string script, string refFuncName)
        {
            // The leading "query" parameter lets the script read and reassign the query value, and
            // the appended "return query" makes the function always return it. The newline keeps
            // the return off the script's last line, for example when that line ends in a comment.
            // A null parameterNames throws in Concat.
            return AddScriptAsync(
                nameFormat: "Dataflow: {0} {1}",
                nameParts: new string[] { queryElementTypeName, queryElementName },
                parameterNames: new string[] { "query" }.Concat(parameterNames).ToArray(),
                script: script + "\nreturn query",
                refFuncName: refFuncName);
        }

        /// <summary>
        /// Add the <paramref name="script"/> as script query function for the given <paramref name="queryElementName"/> and 
        /// <paramref name="queryElementTypeName"/> to the script engine and return the query functions name.
        /// </summary>
        /// <param name="queryElementTypeName"></param>
        /// <param name="queryElementName"></param>
        /// <param name="queryElementFunctionName"></param>
        /// <param name="parameterNames"></param>
        /// <param name="script"></param>
        /// <param name="refFuncName">The function name to reference to. See <seealso cref="SessionRecorder"/> for further information.</param>
        /// <returns>The recorded script function name.</returns>
        public static Task<string> AddScriptForQueryElementFunctions(string queryElementTypeName, string queryElementName, string queryElementFunctionName, string[] parameterNames, string script, string refFuncName)
        {
            // "item" and "index" are always the first two parameters, ahead of the caller's names.
            // A null parameterNames throws in Concat.
            return AddScriptAsync(
                nameFormat: "Dataflow: {0} {1} {2}",
                nameParts: new string[] { queryElementTypeName, queryElementName, queryElementFunctionName },
                parameterNames: new string[] { "item", "index" }.Concat(parameterNames).ToArray(),
                script: script,
                refFuncName: refFuncName);
        }

        /// <summary>
        /// Get the script function name by performing a string format operation and replacing illegal characters with underscore.
        /// </summary>
        /// <param name="nameFormat">The name format.</param>
        /// <param name="nameParts">The name parts.</param>
        /// <returns></returns>
        public static string GetFuncName(string nameFormat, params string[] nameParts)
        {
            // Empty or null parts are replaced in the caller's array itself, so the generated
            // names are visible to the caller after the call.
            for (int i = 0; i < nameParts.Length; i++)
            {
                if (nameParts[i].IsNullOrEmpty())
                {
                    // A GUID without dashes keeps the resulting name unique when a part is
                    // missing. Two calls with the same missing part therefore never produce the
                    // same function name.
                    nameParts[i] = Guid.NewGuid().ToString().Replace("-", string.Empty);
                }
            }

            // The name is lowercased before it is made valid, so names that differ only in case
            // collide. For example, "Data: {0} {1}" with "Grid" and "Main" becomes "data: grid
            // main" before conversion.
            return nameFormat.ReplaceWith(nameParts).ToLowerInvariant().ConvertToValidName();
        }

        /// <summary>
        /// Get the script function code including a function with the given name, it's parameters and the given script.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="script">The script.</param>
        /// <returns></returns>
        public static string GetFuncCode(string name, string[] parameterNames, string script)
        {
            var code = new StringBuilder();
            code.AppendFormat("function {0}(", name);

            // A null parameterNames gives a loop of zero iterations, so the indexing below never
            // runs on null.
            for (int i = 0; i < (parameterNames ?? []).Length; i++)
            {
                string p = parameterNames[i];
                // Each parameter name is converted to a valid name, so two different raw names can
                // end up identical.
                code.Append(p.ConvertToValidName());

                // The separator goes only between names, for example "function f(a, b)".
                if (i + 1 < parameterNames.Length)
                {
                    code.Append(", ");
                }
            }

            code.AppendLine(")");
            // The script starts on the line after the signature. Error line numbers must be read
            // with this in mind.
            code.AppendLine(script ?? string.Empty);
            code.AppendLine("end");

            return code.ToString();
        }

        /// <summary>
        /// Evaluate the given function name with the given parameters and return no result.
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Task<object?> EvalFuncAsync(string funcName, params object[] args)
        {
            return EvalFuncAsync(funcName, false, null, false, args);
        }

        /// <summary>
        /// Evaluate the given function name with the given parameters and return no result.
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="args"></param>
        /// <param name="returnNeeded"></param>
        /// <param name="returnType"></param>
        /// <param name="allowVoidResult"></param>
        /// <returns></returns>
        public static Task<object?> EvalFuncAsync(string funcName, bool returnNeeded, Type? returnType, bool allowVoidResult, params object[] args)
        {
            // The non-throwing access check returns null instead of failing when the script
            // evaluator is unavailable.
            if (!RuntimeApplication.Current.CheckAccess(false, RA.ScriptEvaluator))
            {
                return Task.FromResult<object?>(null);
            }

            return RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(funcName, returnNeeded, returnType, allowVoidResult, args);
        }

        /// <summary>
        /// Evaluate the given function name and return no result.
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static Task EvalFuncAsync(Closure func)
        {
            // Without access, this completes without running the closure.
            if (!RuntimeApplication.Current.CheckAccess(false, RA.ScriptEvaluator))
            {
                return Task.CompletedTask;
            }

            return RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(func);
        }

        /// <summary>
        /// Evaluate the given text asynchronously, add script function(s) if not existing, and return the result.
        /// </summary>
        /// <param name="id">The ID of the expression.</param>
        /// <param name="text">The text.</param>
        /// <param name="evalParameters"></param>
        /// <returns></returns>
        /// <param name="returnTextOnError">True: a script error returns the text unevaluated instead of throwing.</param>
        public static async Task<string> EvalTextAsync(string id, string text, bool evalParameters = true, bool returnTextOnError = false)
        {
            id.GetOrThrowIfNullOrWhiteSpace(nameof(id));

            // Null or empty text, text without blocks, or missing evaluator access all fall
            // through and return the text unchanged.
            if (text.IsNotNullOrEmpty())
            {
                if (ContainsCode(text) || (evalParameters && ContainsParameter(text)))
                {
                    if (RuntimeApplication.Current.CheckAccess(false, RA.ScriptEvaluator))
                    {
                        var scriptEvaluator = RuntimeApplication.Current.ScriptEvaluator;
                        // Each call numbers its blocks from 1, so re-evaluating the same id reuses
                        // the same function names.
                        int funcIndex = 1;

                        try
                        {
                        return await EvalCodeBlocksAsync(text, evalParameters, async script =>
                        {
                            // For example, id "grid1" gives functions named from "Script: grid1
                            // 1", "Script: grid1 2", and so on, after conversion to valid names.
                            string funcName = GetFuncName(nameFormat: "Script: {0} {1}", id, (funcIndex++).ToString());
                            string funcCode = GetFuncCode(funcName, null, script);

                            // Register script for script evaluation.
                            SessionRecorder.RegisterScript(funcName, SessionScriptInfo.Ignored);

                            // The add and the evaluation happen for every block on every call. The
                            // name is stable, but the code is re-added each time.
                            await scriptEvaluator.AddScriptAsync(funcName, funcCode, 0).ConfigureAwait(false);

                            var result = await scriptEvaluator.EvalFuncAsync(funcName, true, typeof(string)).ConfigureAwait(false);
                            // A non-string or null result becomes an empty string, so a block
                            // never stays in the output as raw code.
                            return (result as string) ?? string.Empty;
                        }).ConfigureAwait(false);
                        }
                        catch (Exception) when (returnTextOnError)
                        {
                            return text;
                        }
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Evaluate the given text, add script function(s) if not existing, and return the result.
        /// </summary>
        /// <param name="id">The ID of the expression.</param>
        /// <param name="text">The text.</param>
        /// <param name="evalParameters"></param>
        /// <returns></returns>
        /// <param name="returnTextOnError">True: a script error returns the text unevaluated instead of throwing.</param>
        public static string EvalText(string id, string text, bool evalParameters = true, bool returnTextOnError = false)
        {
            // Synchronous twin of EvalTextAsync; the same naming and fallback rules apply.
            id.GetOrThrowIfNullOrWhiteSpace(nameof(id));

            if (text.IsNotNullOrEmpty())
            {
                if (ContainsCode(text) || (evalParameters && ContainsParameter(text)))
                {
                    if (RuntimeApplication.Current.CheckAccess(false, RA.ScriptEvaluator))
                    {
                        var scriptEvaluator = RuntimeApplication.Current.ScriptEvaluator;
                        int funcIndex = 1;

                        try
                        {
                        return EvalCodeBlocks(text, evalParameters, (script) =>
                        {
                            string funcName = GetFuncName(nameFormat: "Script: {0} {1}", id, (funcIndex++).ToString());
                            string funcCode = GetFuncCode(funcName, null, script);

                            // Register script for script evaluation.
                            SessionRecorder.RegisterScript(funcName, SessionScriptInfo.Ignored);

                            scriptEvaluator.AddScript(funcName, funcCode, 0);

                            var result = scriptEvaluator.EvalFunc(funcName, true, typeof(string));
                            return (result as string) ?? string.Empty;
                        });
                        }
                        catch (Exception) when (returnTextOnError)
                        {
                            return text;
                        }
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Parse the given text parameter values and code blocks and swap them with prepared asynchronous code functions.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="evalParameters"></param>
        /// <returns></returns>
        public static Task<PreparedText> PrepareEvalTextForXQLAsync(string? text, bool evalParameters = true)
        {
            // Null text is accepted here and becomes an empty PreparedText rather than throwing.
            if (text.IsNotNullOrEmpty())
            {
                if (ContainsCode(text) || (evalParameters && ContainsParameter(text)))
                {
                    // The XQL variant writes list parameters in table format (see
                    // EvalParameterBlocksForXQLAsync).
                    return PrepareEvalCodeBlocksForXQLAsync(text, evalParameters);
                }
            }

            return Task.FromResult(new PreparedText(text ?? string.Empty));
        }

        /// <summary>
        /// Parse the given text parameter values and code blocks and swap them with prepared asynchronous code functions.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="evalParameters"></param>
        /// <returns></returns>
        public static Task<PreparedText> PrepareEvalTextAsync(string? text, bool evalParameters = true)
        {
            if (text.IsNotNullOrEmpty())
            {
                if (ContainsCode(text) || (evalParameters && ContainsParameter(text)))
                {
                    return PrepareEvalCodeBlocksAsync(text, evalParameters);
                }
            }

            return Task.FromResult(new PreparedText(text ?? string.Empty));
        }

        /// <summary>
        /// Eval parameter values and prepared code blocks asynchronously and return the result text.
        /// </summary>
        /// <param name="preparedText">The result of <see cref="PrepareEvalCodeBlocksAsync(string, bool, string?)"/>.</param>
        /// <returns>The text with evaluated parameter values and code blocks.</returns>
        public static Task<string> EvalPreparedTextAsync(PreparedText preparedText)
        {
            preparedText.ThrowIfNull(nameof(preparedText));

            // Text prepared without code blocks is returned without touching the script evaluator.
            if (preparedText.FuncNames.Count == 0)
            {
                return Task.FromResult(preparedText.Text);
            }

            return EvalCodeBlocksAsync(preparedText);
        }

        /// <summary>
        /// Parse the given text code blocks and swap them with prepared asynchronous code functions.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="evalParameters"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Task<PreparedText> PrepareEvalCodeBlocksForXQLAsync(string text, bool evalParameters, string? id = null)
        {
            RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);

            return PrepareEvalCodeBlocksAsync(text, evalParameters, RuntimeApplication.Current.ScriptEvaluator, id, true);
        }

        /// <summary>
        /// Parse the given text code blocks and swap them with prepared asynchronous code functions.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="evalParameters"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Task<PreparedText> PrepareEvalCodeBlocksAsync(string text, bool evalParameters, string? id = null)
        {
            RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);

            return PrepareEvalCodeBlocksAsync(text, evalParameters, RuntimeApplication.Current.ScriptEvaluator, id);
        }

        /// <summary>
        /// Parse the given text code blocks and swap them with prepared asynchronous code functions.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="evalParameters"></param>
        /// <param name="scriptEvaluator"></param>
        /// <param name="id"></param>
        /// <param name="writeTableFormatIfList"></param>
        /// <returns></returns>
        public static async Task<PreparedText> PrepareEvalCodeBlocksAsync(string text, bool evalParameters, ScriptEvaluator scriptEvaluator, string? id = null, bool writeTableFormatIfList = false)
        {
            scriptEvaluator.ThrowIfNull(nameof(scriptEvaluator));

            // Eval parameter block first because function name length is limited.
            if (evalParameters)
            {
                text = await (writeTableFormatIfList ? EvalParameterBlocksForXQLAsync(text) : EvalParameterBlocksAsync(text)).ConfigureAwait(false);
            }

            // Eval code blocks next.
            string funcBGuid = id ?? Guid.NewGuid().ToString().Replace("-", string.Empty);
            int funcIndex = 1;
            List<string> funcNames = new List<string>();
            text = await EvalBlocksAsync(text, BlockType.Code, async script =>
            {
                string funcName = GetFuncName(nameFormat: "Script: {0} {1}", funcBGuid, (funcIndex++).ToString());
                string funcCode = GetFuncCode(funcName, null, script);

                // Register script for script evaluation.
                SessionRecorder.RegisterScript(funcName, SessionScriptInfo.Ignored);

                await scriptEvaluator.AddScriptAsync(funcName, funcCode, 0).ConfigureAwait(false);

                funcNames.Add(funcName);
                // Each block is replaced by an empty "#{}#" marker.
                // EvalCodeBlocksAsync(PreparedText) relies on those markers appearing in the same
                // order as funcNames.
                return "#{}#";
            }).ConfigureAwait(false);

            return new PreparedText(text, funcNames);
        }

        /// <summary>
        /// Eval parameter values and prepared code blocks asynchronously and return the result text.
        /// </summary>
        /// <param name="preparedText">The result of <see cref="PrepareEvalCodeBlocksAsync(string, bool, string?)"/>.</param>
        /// <returns>The text with evaluated parameter values and code blocks.</returns>
        public static Task<string> EvalCodeBlocksAsync(PreparedText preparedText)
        {
            RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);

            return EvalCodeBlocksAsync(preparedText, RuntimeApplication.Current.ScriptEvaluator);
        }

        /// <summary>
        /// Eval parameter values and prepared code blocks asynchronously and return the result text.
        /// </summary>
        /// <param name="preparedText">The result of <see cref="PrepareEvalCodeBlocksAsync(string, bool, string?)"/>.</param>
        /// <returns>The text with evaluated parameter values and code blocks.</returns>
        public static async Task<string> EvalCodeBlocksAsync(PreparedText preparedText, ScriptEvaluator scriptEvaluator)
        {
            preparedText.ThrowIfNull(nameof(preparedText));
            scriptEvaluator.ThrowIfNull(nameof(scriptEvaluator));

            if (preparedText.FuncNames.Count == 0)
            {
                return preparedText.Text;
            }

            // Eval code block next.
            int funcIndex = 0;
            return await EvalBlocksAsync(preparedText.Text, BlockType.Code, async (s) =>
            {
                string funcName = preparedText.FuncNames[funcIndex++];
                var result = await scriptEvaluator.EvalFuncAsync(funcName, true, typeof(string)).ConfigureAwait(false);
                return (result as string) ?? string.Empty;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Parse the given text and parameter values, code and parameter blocks and run the <paramref name="replaceFunc"/> all blocks.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="evalParameters">Set to <code>true</code> to eval parameter values.</param>
        /// <param name="replaceFunc">The replace function which evaluates the code.</param>
        /// <returns>The text with evaluated parameter values.</returns>
        public static async Task<string> EvalCodeBlocksAsync(string text, bool evalParameters, Func<string, Task<string>> replaceFunc)
        {
            if (evalParameters)
            {
                // Parameters are rewritten first into "#{return data.name}#" code blocks, so the
                // code pass below also evaluates them.
                text = await EvalParameterBlocksAsync(text).ConfigureAwait(false);
            }

            return await EvalBlocksAsync(text, BlockType.Code, replaceFunc).ConfigureAwait(false);
        }

        /// <summary>
        /// Parse the given text and parameter values, code and parameter blocks and run the <paramref name="replaceFunc"/> all blocks.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="evalParameters">Set to <code>true</code> to eval parameter values.</param>
        /// <param name="replaceFunc">The replace function which evaluates the code.</param>
        /// <returns>The text with evaluated parameter values.</returns>
        public static string EvalCodeBlocks(string text, bool evalParameters, Func<string, string> replaceFunc)
        {
            if (evalParameters)
            {
                text = EvalParameterBlocks(text);
            }

            return EvalBlocks(text, BlockType.Code, replaceFunc);
        }

        /// <summary>
        /// Parse the given text and parameter blocks and run the <paramref name="replaceFunc"/> for all blocks.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="replaceFunc">The replace function which evaluates the parameter value.</param>
        /// <returns>The text with evaluated parameter values.</returns>
        public static Task<string> EvalParameterBlocksAsync(string text, Func<string, Task<string>> replaceFunc)
        {
            return EvalBlocksAsync(text, BlockType.Parameter, replaceFunc);
        }

        /// <summary>
        /// Parse the given text and parameter blocks and swap them with a script writing the parameter value in table format if it is a list.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The text with replaced parameter blocks.</returns>
        public static Task<string> EvalParameterBlocksForXQLAsync(string text)
        {
            // The "$PARAMETER" placeholder is filled with the parameter name, for example
            // "#[rows]#" becomes "#{return xql.writeTableFormatIfList(data.rows)}#".
            return EvalParameterBlocksAsync(text, "#{return xql.writeTableFormatIfList(data.$PARAMETER)}#");
        }

        /// <summary>
        /// Parse the given text and parameter values, parameter blocks and swap those with the <paramref name="replacement"/> string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="replacement">The replacement string for parameter blocks and parameter names where the placeholder '$PARAMETER' will be replaced with the value. If <code>null</code>, the original value will be taken. The default replacement string is <code>#{return data.$PARAMETER}#</code>.</param>
        /// <returns>The text with evaluated parameter values and replaced parameter blocks.</returns>
        public static Task<string> EvalParameterBlocksAsync(string text, string replacement = "#{return data.$PARAMETER}#")
        {
            return EvalBlocksAsync(text, BlockType.Parameter, p =>
            {
                // When replacement is null, the replace function returns null and EvalBlocksAsync
                // keeps the original block text.
                return Task.FromResult<string?>(replacement?.Replace("$PARAMETER", p));
            });
        }

        /// <summary>
        /// Parse the given text and parameter values, parameter blocks and swap those with the <paramref name="replacement"/> string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="replacement">The replacement string for parameter blocks and parameter names where the placeholder '$PARAMETER' will be replaced with the value. If <code>null</code>, the original value will be taken. The default replacement string is <code>#{return data.$PARAMETER}#</code>.</param>
        /// <returns>The text with evaluated parameter values and replaced parameter blocks.</returns>
        public static string EvalParameterBlocks(string text, string replacement = "#{return data.$PARAMETER}#")
        {
            return EvalBlocks(text, BlockType.Parameter, p => replacement?.Replace("$PARAMETER", p));
        }

        /// <summary>
        /// Get the final error message for the given exception while using the script engine.
        /// </summary>
        /// <param name="error">The exception.</param>
        /// <returns>A message wihich is ready to be shown.</returns>
        public static string? GetErrorMessage(this Exception error)
        {
            string? errorMessage = null;

            if (error is ScriptRuntimeException sre)
            {
                // Take the MoonSharp error message if possible.
                int? additionalyAddedScriptlinesCount = error.Data["AdditionallyAddedScriptlinesCount"] as int?;
                errorMessage = sre.DecoratedMessage;

                if (additionalyAddedScriptlinesCount > 0)
                {
                    // We add some lines automatically to the script to make library function work. This results in wrong line numbers and we will correct this.

                    string[]? tokens = errorMessage?.Split(':');
                    // Three colon-separated tokens means the position sits in the second token,
                    // for example "name:(12,5): msg". With 2 added lines this becomes "name:(Line
                    // 10, Character 5): msg". A message that itself contains a colon changes the
                    // token count and is left uncorrected.
                    if (tokens?.Length == 3)
                    {
                        string[] positionInfo = tokens[1].Split(',');
                        int lineNumber = Convert.ToInt32(positionInfo[0].TrimStart('('), System.Globalization.CultureInfo.InvariantCulture);
                        int? newLineNumber = lineNumber - additionalyAddedScriptlinesCount;
                        errorMessage = $"{tokens[0]}:(Line {newLineNumber}, Character {positionInfo[1]}:{tokens[2]}";
                    }
                    else if (tokens?.Length == 5)
                    {
                        // Five tokens means the position sits in the fourth token, and the first
                        // two tokens are dropped from the rebuilt message.
                        string[] positionInfo = tokens[3].Split(',');
                        int lineNumber = Convert.ToInt32(positionInfo[0].TrimStart('('), System.Globalization.CultureInfo.InvariantCulture);
                        int? newLineNumber = lineNumber - additionalyAddedScriptlinesCount;
                        errorMessage = $"{tokens[2]}:(Line {newLineNumber}, Character {positionInfo[1]}:{tokens[4]}";
                    }
                }

                // The messages contain function names, which are technical names without any meaning for the user. So for the final error messages
                // we will remove this function identification.
                if (errorMessage is not null)
                {
                    // Strips the technical "libfunc_" prefix from generated function names
                    // anywhere in the message.
                    errorMessage = errorMessage.Replace("libfunc_", string.Empty);
                }

            }

            // The fallbacks also apply to non-script exceptions and to script messages that ended
            // up empty.
            if (errorMessage.IsNullOrEmpty())
            {
                // Just take the most inner message we can get (maybe not required, but its a fallback).
                errorMessage = error?.GetMostInnerMessage();

                if (errorMessage.IsNullOrEmpty())
                {
                    // Take error message as last fallback to get some error information.
                    errorMessage = error?.Message;
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Gets error position information out of an exception.
        /// </summary>
        /// <param name="error"></param>
        /// <returns>The error information.</returns>
        public static (string? DecoratedMessage, List<int> AffectedLines, int StartCharacter, int EndCharacter) GetScriptErrorPositionInfo(Exception error)
        {
            string? errorMessage = null;
            var affectedLines = new List<int>();

            try
            {
                if (error is InterpreterException ie)
                {
                    // Take the MoonSharp error message if possible.
                    int? additionallyAddededScriptlinesCount = ie.Data["AdditionallyAddedScriptlinesCount"] as int?;

                    if (!additionallyAddededScriptlinesCount.HasValue)
                    {
                        string funcName = GetScriptErrorFunctionName(error);
                        additionallyAddededScriptlinesCount = InterpreterManager.Instance.GetScriptHolder(funcName)?.AdditionallyAddedScriptlinesCount;
                    }

                    int additionalyAddedScriptlinesCount = additionallyAddededScriptlinesCount ?? 0;
                    // A null count from both sources means no correction (0).
                    if (!additionallyAddededScriptlinesCount.HasValue)
                    {
                        additionalyAddedScriptlinesCount = 0;
                        additionallyAddededScriptlinesCount = 0;
                    }

                    errorMessage = ie.DecoratedMessage;
                    string[]? tokens = errorMessage?.Split(':');

                    #region XQL Syntax

                    // Symbol '<' unexpected. Expected one of: identifierquoted identifierplain identifier
                    // XQL:[Query "testsep": Errors Found]
                    // (Line 1-1, Character 2-3): Symbol '<' unexpected. Expected one of: identifierquoted identifierplain identifier

                    if (tokens?.Length == 3)
                    {
                        string position = tokens[1].Trim();
                        // A range position has the form "(l1,c1-l2,c2)", which contains a dash and
                        // splits into three parts on commas.
                        if (position.Contains("-") && position.Split(',').Length == 3)
                        {
                            var positionInLines = position.Split('-');
                            string?[]? pos1 = positionInLines[0]?.Trim(new char[] { '(', ')' })?.Split(',');
                            // Any conversion or index failure in this parsing is caught below and
                            // returns the raw message with no position.
                            int l1 = Convert.ToInt32(pos1?[0], System.Globalization.CultureInfo.InvariantCulture) - additionalyAddedScriptlinesCount;
                            int c1 = Convert.ToInt32(pos1?[1], System.Globalization.CultureInfo.InvariantCulture);
                            string?[]? pos2 = positionInLines[1]?.Trim(new char[] { '(', ')' })?.Split(',');
                            int l2 = Convert.ToInt32(pos2?[0], System.Globalization.CultureInfo.InvariantCulture) - additionalyAddedScriptlinesCount;
                            int c2 = Convert.ToInt32(pos2?[1], System.Globalization.CultureInfo.InvariantCulture);

                            affectedLines.Add(l1);
                            if (l1 != l2)
                            {
                                affectedLines.Add(l2);
                            }

                            // For a range (3,2-3,7) with 1 added line this gives "Line 2,
                            // Character 2 - Line 2, Character 7", and line 2 is listed only once.
                            return ($"Line {l1}, Character {c1} - Line {l2}, Character {c2}", affectedLines, c1, c2);
                        }

                        // XQL:[Query "testsep": Errors Found]
                        // (Line 1, Character 15:): Unexpected symbol near ')'
                        string[] posInfo = tokens[1].Split(',');
                        int line = Convert.ToInt32(posInfo[0].TrimStart('('), System.Globalization.CultureInfo.InvariantCulture);
                        int? newLine = line - additionalyAddedScriptlinesCount;
                        // Single position: start and end characters are reported as 0.
                        affectedLines.Add(newLine.Value);
                        return ($"Line {newLine}, Character {posInfo[1].TrimEnd(')')}", affectedLines, 0, 0);
                    }

                    #endregion XQL Syntax

                    #region XQL Execution

                    if (tokens?.Length == 5)
                    {
                        // Same parsing as the three-token case, using the fourth token for
                        // messages with two extra leading parts.
                        string position = tokens[3].Trim();
                        if (position.Contains("-") && position.Split(',').Length == 3)
                        {
                            var positionInLines = position.Split('-');
                            string?[]? pos1 = positionInLines[0]?.Trim(new char[] { '(', ')' })?.Split(',');
                            int l1 = Convert.ToInt32(pos1?[0], System.Globalization.CultureInfo.InvariantCulture) - additionalyAddedScriptlinesCount;
                            int c1 = Convert.ToInt32(pos1?[1], System.Globalization.CultureInfo.InvariantCulture);
                            string?[]? pos2 = positionInLines[1]?.Trim(new char[] { '(', ')' })?.Split(',');
                            int l2 = Convert.ToInt32(pos2?[0], System.Globalization.CultureInfo.InvariantCulture) - additionalyAddedScriptlinesCount;
                            int c2 = Convert.ToInt32(pos2?[1], System.Globalization.CultureInfo.InvariantCulture);

                            affectedLines.Add(l1);
                            if (l1 != l2)
                            {
                                affectedLines.Add(l2);
                            }

                            return ($"Line {l1}, Character {c1} - Line {l2}, Character {c2}", affectedLines, c1, c2);
                        }

                        string[] posInfo = tokens[3].Split(',');
                        int line = Convert.ToInt32(posInfo[0].TrimStart('('), System.Globalization.CultureInfo.InvariantCulture);
                        int? newLine = line - additionalyAddedScriptlinesCount;
                        affectedLines.Add(newLine.Value);
                        return ($"Line {newLine}, Character {posInfo[1].TrimEnd(')')}", affectedLines, 0, 0);
                    }

                    #endregion XQL Execution
                }

                // No position found.
                return (errorMessage, affectedLines, 0, 0);
            }
            catch
            {
                // Any parse failure degrades to the undecorated message with no position rather
                // than throwing.
                return (errorMessage, affectedLines, 0, 0);
            }
        }

        /// <summary>
        /// Gets function information out of a exception.
        /// </summary>
        /// <param name="error"></param>
        /// <returns>The function name.</returns>
        public static string? GetScriptErrorFunctionName(Exception error)
        {
            if (error is InterpreterException ie)
            {
                // Gets the function name.
                string?[]? tokens = ie.DecoratedMessage?.Split(':');

                // The function name is the part before the first colon, or the third part in the
                // five-token form, matching the layouts used above.
                if (tokens?.Length == 3)
                {
                    return tokens[0]?.Replace("libfunc_", "").Trim();
                }

                if (tokens?.Length == 5)
                {
                    return tokens[2]?.Replace("libfunc_", "").Trim();
                }
            }

            return null;
        }

        #endregion Public static methods

        #region Private static methods

        private static string EvalBlocks(string text, BlockType type, Func<string, string> replaceFunc)
        {
            // Two padding characters let the loop look at i + 1 and i + 2 without a bounds check.
            // The loop stops before them, so they never reach the output.
            string paddedText = (text ?? string.Empty) + "\n\n";
            char sob = type == BlockType.Code ? '{' : '[';
            char eob = type == BlockType.Code ? '}' : ']';
            string name = type == BlockType.Code ? "Code" : "Parameter";

            bool active = false;
            StringBuilder result = new StringBuilder();
            StringBuilder bvalue = new StringBuilder();

            // Scans for "#{"/"}#" (or "#["/"]#"). Inside an active block, "#{{" and "}}#" stand
            // for a literal "#{" and "}#" in the block body.
            for (int i = 0; i < paddedText.Length - 2; i++)
            {
                if (paddedText[i] == '#' && paddedText[i + 1] == sob)
                {
                    if (paddedText[i + 2] == sob)
                    {
                        if (!active)
                        {
                            // A doubled opener outside a block is rejected, as is any closer while
                            // no block is open.
                            throw new InvalidOperationException(name + " blocks not defined correctly.");
                        }

                        bvalue.Append("#").Append(sob);
                        i += 2;
                    }
                    else
                    {
                        if (active)
                        {
                            // Only one level of block is allowed.
                            throw new InvalidOperationException("Nested " + name.ToLowerInvariant() + " blocks not allowed." + (type == BlockType.Code ? " This error will also occur if parameters are defined within a code block." : string.Empty));
                        }

                        active = true;
                        i++;
                    }
                }
                else if (paddedText[i] == eob && paddedText[i + 1] == eob && paddedText[i + 2] == '#')
                {
                    if (!active)
                    {
                        throw new InvalidOperationException(name + " blocks not defined correctly.");
                    }

                    bvalue.Append(eob).Append("#");
                    i += 2;
                }
                else if (paddedText[i] == eob && paddedText[i + 1] == '#')
                {
                    if (!active)
                    {
                        throw new InvalidOperationException(name + " blocks not defined correctly.");
                    }

                    active = false;
                    i++;
                    // The block body is passed trimmed. A null result puts the original, untrimmed
                    // block back into the output.
                    string? val = replaceFunc?.Invoke(bvalue.ToString().Trim());

                    if (val == null)
                    {
                        result.Append("#").Append(sob).Append(bvalue.ToString()).Append(eob).Append("#");
                    }
                    else
                    {
                        result.Append(val);
                    }

                    bvalue.Length = 0;
                }
                else
                {
                    if (active)
                    {
                        bvalue.Append(paddedText[i]);
                    }
                    else
                    {
                        result.Append(paddedText[i]);
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Async twin of EvalBlocks; the parsing rules must stay identical in both.
        /// </summary>
        private static async Task<string> EvalBlocksAsync(string text, BlockType type, Func<string, Task<string?>> replaceFunc)
        {
            string paddedText = (text ?? string.Empty) + "\n\n";
            char sob = type == BlockType.Code ? '{' : '[';
            char eob = type == BlockType.Code ? '}' : ']';
            string name = type == BlockType.Code ? "Code" : "Parameter";

            bool active = false;
            StringBuilder result = new StringBuilder();
            StringBuilder bvalue = new StringBuilder();

            for (int i = 0; i < paddedText.Length - 2; i++)
            {
                if (paddedText[i] == '#' && paddedText[i + 1] == sob)
                {
                    if (paddedText[i + 2] == sob)
                    {
                        if (!active)
                        {
                            throw new InvalidOperationException(name + " blocks not defined correctly.");
                        }

                        bvalue.Append("#").Append(sob);
                        i += 2;
                    }
                    else
                    {
                        if (active)
                        {
                            throw new InvalidOperationException("Nested " + name.ToLowerInvariant() + " blocks not allowed." + (type == BlockType.Code ? " This error will also occur if parameters are defined within a code block." : string.Empty));
                        }

                        active = true;
                        i++;
                    }
                }
                else if (paddedText[i] == eob && paddedText[i + 1] == eob && paddedText[i + 2] == '#')
                {
                    if (!active)
                    {
                        throw new InvalidOperationException(name + " blocks not defined correctly.");
                    }

                    bvalue.Append(eob).Append("#");
                    i += 2;
                }
                else if (paddedText[i] == eob && paddedText[i + 1] == '#')
                {
                    if (!active)
                    {
                        throw new InvalidOperationException(name + " blocks not defined correctly.");
                    }

                    active = false;
                    i++;
                    string bvalueString = bvalue.ToString().Trim();
                    // A null replaceFunc makes the awaited task null, and awaiting it throws
                    // NullReferenceException; the sync version instead keeps the block.
                    string? val = await (replaceFunc?.Invoke(bvalueString)).ConfigureAwait(false);

                    if (val == null)
                    {
                        result.Append("#").Append(sob).Append(bvalue).Append(eob).Append("#");
                    }
                    else
                    {
                        result.Append(val);
                    }

                    bvalue.Length = 0;
                }
                else
                {
                    if (active)
                    {
                        bvalue.Append(paddedText[i]);
                    }
                    else
                    {
                        result.Append(paddedText[i]);
                    }
                }
            }

            return result.ToString();
        }

        #endregion Private static methods

        private enum BlockType
        {
            Code,
            Parameter
        }
    }
}
