/*
 * Interprets and rewrites the template and script text used by the designer. Text may carry
 * #[name]# parameter blocks, which EvalParameter turns into #{...}# code blocks by default.
 * EvalText then runs each code block through a ScriptEvaluator and splices the results back in.
 * Other methods scan scripts with regular expressions for data.<source>, flows.<flow>,
 * screens['x'].<control> and function-call references, and either report or rename them; some
 * build usage messages from script names supplied by PackageInfo. Two package-wide passes rewrite
 * reload-flow calls and adjust stored block XML before loading. All methods are static, and the
 * only shared state is one precompiled regex.
 */
using Obdenix.BuildingBlocks;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.ViewModels;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using Path = System.IO.Path;

namespace Obdenix.Designer.Helpers
{
    static class ScriptHelper
    {
        /// <summary>
        /// Compiled once and shared by every call, it captures in the member group the name that
        /// follows screens['Name'] or screens["Name"]. The two-second timeout makes a slow match
        /// throw RegexMatchTimeoutException instead of running on.
        /// </summary>
        private static readonly Regex ReferencedControlRegex =
            new("screens\\s*\\[\\s*['\"][A-Za-z_]\\w*['\"]\\s*\\]\\s*.\\s*(?<member>[A-Za-z_]\\w*)",
                RegexOptions.IgnoreCase | RegexOptions.Compiled,
                TimeSpan.FromSeconds(2));

        /// <summary>
        /// Expands a template in two passes. Parameter blocks go first: through EvalParameterForXQL
        /// when writeTableFormatIfList is set, through EvalParameter otherwise, or not at all when
        /// evalParameter is false. Then each #{...}# code block is evaluated and replaced by its
        /// string result. Example: "Speed: #[Speed]#" becomes "Speed: #{return data.Speed}#", then
        /// "Speed: " followed by the evaluator's result for return data.Speed. Malformed blocks are
        /// logged and the input text is returned unchanged.
        /// </summary>
        public static string EvalText(string text, ScriptEvaluator evaluator = null, bool evalParameter = true, bool throwOnException = false, bool writeTableFormatIfList = false)
        {
            // Set only just before an evaluation error is rethrown, so the outer exception filter
            // lets that exception escape instead of logging it and returning the input.
            bool evalFailed = false;
            try
            {
                var evalText = evalParameter ? writeTableFormatIfList ? EvalParameterForXQL(text) : EvalParameter(text) : text;
                // A null result is treated as empty, so the scan below still runs and returns an
                // empty string.
                if (evalText == null)
                {
                    evalText = string.Empty;
                }

                // The two padding characters let the loop read str[i + 1] and str[i + 2] without
                // bounds checks. The loop stops before them, so they never reach the output: for
                // "a" the padded length is 3 and only index 0 is visited.
                string str = evalText + "\n\n";
                // True between an opening #{ and its closing }#; while set, characters are
                // collected into code instead of being copied to the output.
                bool isCode = false;

                var completeText = new StringBuilder();
                var code = new StringBuilder();


                // Without a supplied evaluator, one is built from the current package so scripts
                // can read the Data global and, when timers exist, the Timers global.
                if (evaluator == null)
                {
                    // Package may be null; then both values are null and the fallback branch below
                    // is taken.
                    var dataInfo = ObdenixProject.Package?.Data;
                    var timerInfos = ObdenixProject.Package?.Timers;
                    if (dataInfo != null)
                    {
                        evaluator = new ScriptEvaluator().Initialize(interpreter =>
                        {
                            interpreter.AddToGlobals("Data", new MainUserData(dataInfo));
                            if (timerInfos != null)
                            {
                                interpreter.AddToGlobals("Timers", new TimerCollectionUserData(timerInfos));
                            }
                        });
                    }
                    else
                    {
                        // No package data is available here, so the fallback evaluator gets
                        // neither the Data nor the Timers global.
                        LogHelper.Warning(
                            "Could not properly initialize the script evaluator. Script validation and dataflows may not be working.");
                        evaluator = new ScriptEvaluator().Initialize(); // Instead, this method itself should be passed a preconfigured ScriptEvaluator object, like in all other scenarios. This is just a fallback to prevent the app from crashing.
                    }
                }

                // Each marker test consumes its extra characters by advancing i, so the loop
                // increment lands just after the marker.
                for (int i = 0; i < str.Length - 2; i++)
                {
                    // #{ opens a block, while #{{ is the escape for a literal #{ and is accepted
                    // only inside a block.
                    if (str[i] == '#' && str[i + 1] == '{')
                    {
                        if (str[i + 2] == '{')
                        {
                            if (!isCode)
                            {
                                throw new InvalidOperationException("Code blocks not defined correctly.");
                            }
                            code.Append("#{");
                            i += 2;
                        }
                        else
                        {
                            if (isCode)
                            {
                                throw new InvalidOperationException("Nested code blocks not allowed.");
                            }
                            isCode = true;
                            i++;
                        }
                    }
                    else if (str[i] == '}' && str[i + 1] == '}' && str[i + 2] == '#')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Code blocks not defined correctly.");
                        }
                        // The escape }}# adds a literal }# to the code. It is tested before the
                        // plain }# so the three characters are not read as a } followed by a
                        // closing marker.
                        code.Append("}#");
                        i += 2;
                    }
                    else if (str[i] == '}' && str[i + 1] == '#')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Code blocks not defined correctly.");
                        }
                        // The block is closed here and evaluated at once; the buffer is cleared
                        // afterwards for the next block.
                        isCode = false;
                        i++;

                        var foundProcessed = string.Empty;
                        try
                        {
                            // An empty or whitespace-only block such as #{}# contributes nothing
                            // and never reaches the evaluator.
                            if (!code.ToString().IsNullOrWhiteSpace())
                            {
                                foundProcessed = evaluator.Eval<string>(code.ToString(), "ScriptHelper_EvalText");
                            }
                        }
                        catch (Exception ex)
                        {
                            // With throwOnException the error propagates to the caller. Otherwise
                            // it is logged and the block contributes an empty string, so the rest
                            // of the text still renders.
                            if (throwOnException)
                            {
                                evalFailed = true;
                                throw;
                            }
                            LogHelper.Error(ex);
                        }

                        completeText.Append(foundProcessed);
                        code.Length = 0;
                    }
                    else if (isCode)
                    {
                        code.Append(str[i]);
                    }
                    else
                    {
                        completeText.Append(str[i]);
                    }
                }

                // Text that ends inside an open block is rejected; the handler below logs it and
                // returns the original text.
                if (isCode)
                {
                    throw new InvalidOperationException("Code blocks not defined correctly.");
                }

                return completeText.ToString();
            }
            catch (Exception ex) when (!evalFailed)
            {
                // Reached for malformed markers and any other failure except a rethrown evaluation
                // error. The caller gets the input unchanged, never a partial result.
                LogHelper.Error(ex);
                return text;
            }
        }

        /// <summary>
        /// Works like EvalParameter but wraps each parameter value in an xql.writeTableFormatIfList
        /// call, so #[Orders]# becomes #{return xql.writeTableFormatIfList(data.Orders)}#.
        /// </summary>
        public static string EvalParameterForXQL(string text)
        {
            return EvalParameter(text, "#{return xql.writeTableFormatIfList(data.$PARAMETER)}#");
        }

        /// <summary>
        /// Replaces each #[name]# with the replacement template, putting the trimmed name in place
        /// of every $PARAMETER; by default #[ Speed ]# becomes #{return data.Speed}#. A null or
        /// whitespace template leaves every block as written.
        /// </summary>
        public static string EvalParameter(string text, string replacement = "#{return data.$PARAMETER}#")
        {
            return EvalParameter(text, p =>
            {
                if (!replacement.IsNullOrWhiteSpace())
                {
                    return replacement.Replace("$PARAMETER", p);
                }
                return null;
            });
        }

        /// <summary>
        /// Replaces each #[name]# with the dictionary value for its trimmed name, using the
        /// dictionary's own key comparison. Absent names, and a null dictionary, leave the block in
        /// place.
        /// </summary>
        public static string EvalParameter(string text, IDictionary<string, string> values)
        {
            return EvalParameter(text, p =>
            {
                if (values == null || p == null || !values.ContainsKey(p))
                {
                    return null;
                }
                return values[p];
            });
        }

        /// <summary>
        /// Shared scanner for parameter blocks. It follows the code-block rules of EvalText with #[
        /// and ]# instead: #[[ and ]]# are literal escapes inside a block, and nesting is rejected.
        /// The function decides each block's text, and a null return keeps the block. Any
        /// exception, including malformed markers, is logged and the original text is returned.
        /// </summary>
        public static string EvalParameter(string text, Func<string, string> replacementFunc)
        {
            try
            {
                // Null input is treated as empty; the two newlines are lookahead padding and are
                // never copied out.
                string str = (text ?? string.Empty) + "\n\n";
                bool isCode = false;

                var completeText = new StringBuilder();
                var code = new StringBuilder();

                for (int i = 0; i < str.Length - 2; i++)
                {
                    if (str[i] == '#' && str[i + 1] == '[')
                    {
                        if (str[i + 2] == '[')
                        {
                            if (!isCode)
                            {
                                throw new InvalidOperationException("Parameter blocks not defined correctly.");
                            }
                            code.Append("#[");
                            i += 2;
                        }
                        else
                        {
                            if (isCode)
                            {
                                throw new InvalidOperationException("Nested Parameter blocks not allowed.");
                            }
                            isCode = true;
                            i++;
                        }
                    }
                    else if (str[i] == ']' && str[i + 1] == ']' && str[i + 2] == '#')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Parameter blocks not defined correctly.");
                        }
                        code.Append("]#");
                        i += 2;
                    }
                    else if (str[i] == ']' && str[i + 1] == '#')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Parameter blocks not defined correctly.");
                        }
                        isCode = false;
                        i++;

                        var parameterName = code.ToString().Trim();
                        // A null function acts like one that always returns null, so every block
                        // is kept.
                        string replacement = replacementFunc?.Invoke(parameterName);

                        if (replacement == null)
                        {
                            // The kept block is rebuilt from the untrimmed collected text, so
                            // spaces inside the markers survive.
                            completeText.Append("#[").Append(code).Append("]#");
                        }
                        else
                        {
                            completeText.Append(replacement);
                        }

                        code.Length = 0;
                    }
                    else if (isCode)
                    {
                        code.Append(str[i]);
                    }
                    else
                    {
                        completeText.Append(str[i]);
                    }
                }

                return completeText.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return text;
            }
        }

        /// <summary>
        /// Runs a whole script. Each entry of scripts is first registered on the evaluator, and a
        /// default evaluator is created when none is given. Any exception is logged and null is
        /// returned, so null means either a failure or a null result.
        /// </summary>
        public static object EvalScript(string script, ScriptEvaluator evaluator = null, IList<string> scripts = null)
        {
            try
            {
                if (evaluator == null)
                {
                    evaluator = new ScriptEvaluator().Initialize();
                }

                scripts?.ForEach(s => evaluator.AddScript(s));
                return evaluator.Eval(script ?? string.Empty, true, null, null, null, "ScriptHelper_EvalScript");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Works like EvalScript but invokes the named function defined by script; failures are
        /// logged and yield null.
        /// </summary>
        public static object EvalScriptFunction(string script, string functionName, ScriptEvaluator evaluator = null, IList<string> scripts = null)
        {
            try
            {
                if (evaluator == null)
                {
                    evaluator = new ScriptEvaluator().Initialize();
                }

                scripts?.ForEach(s => evaluator.AddScript(s));
                
                return evaluator.EvalFunction(script ?? string.Empty, functionName, true, null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// True when the text is one whole code block or holds at least one parameter block.
        /// </summary>
        public static bool ContainsCodeOrParameter(string text)
        {
            return ContainsCode(text) || ContainsParameter(text);
        }

        /// <summary>
        /// Only a text that is entirely one block counts: it must start with #{ and end with }#.
        /// "#{}#" (length 4) qualifies, while "x #{a}#" does not because of the leading x.
        /// </summary>
        public static bool ContainsCode(string text)
        {
            if (text == null)
            {
                return false;
            }

            return text.Length >= 4 && text.Substring(0, 2) == "#{" && text.Substring(text.Length - 2) == "}#";
        }

        public static bool ContainsParameter(string text)
        {
            if (text == null)
            {
                return false;
            }

            // A parameter name must be non-empty and hold no whitespace or brackets. "#[Speed]#"
            // matches, but "#[ Speed ]#" and "#[]#" do not, even though EvalParameter still
            // replaces the spaced form after trimming.
            string regex = @"#\[[^\s\[\]]+\]#";
            return Regex.IsMatch(text, regex);
        }

        /// <summary>
        /// Wraps text in code markers unconditionally. The doubled braces in the interpolated
        /// string yield single literal braces, so "x" becomes "#{x}#" and null becomes an empty
        /// block.
        /// </summary>
        public static string MakeCode(string text)
        {
            if (text == null)
            {
                return "#{}#";
            }
            return $"#{{{text}}}#";
        }

        /// <summary>
        /// Wraps text only when ContainsCode says it is not already a whole block, so applying it
        /// twice gives the same result as once.
        /// </summary>
        public static string MakeCodeIfNeeded(string text)
        {
            if (!ContainsCode(text))
            {
                if (text != null)
                {
                    return $"#{{{text}}}#";
                }
                return "#{}#";
            }

            return text;
        }

        /// <summary>
        /// Strips every #{ and }# anywhere in the text, not only at its ends, leaving the bare
        /// code.
        /// </summary>
        public static string NormalizeCode(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return text.Replace("#{", string.Empty).Replace("}#", string.Empty);
        }

        /// <summary>
        /// Accepts a name that passes IsValidName and is not one of the listed reserved words. The
        /// lookup is case-sensitive, so "end" is rejected while "End" is accepted.
        /// </summary>
        public static bool IsIdentifier(string text)
        {
            if (!text.IsValidName())
            {
                return false;
            }

            string[] reservedWords =
            {
                "and", "break", "do", "else", "elseif", "end", "false", "for", "function", "if", "in", "local", "nil",
                "not", "or", "repeat", "return", "then", "true", "until", "while"
            };
            return !reservedWords.Contains(text);
        }

        /// <summary>
        /// Lists the distinct names a script reads through data.&lt;name&gt;, with the data. prefix
        /// removed and lower-cased, in order of first appearance and without excludeSource.
        /// Whitespace input yields an empty array.
        /// </summary>
        public static string[] GetReferencedSources(string script, string excludeSource)
        {
            if (script.IsNullOrWhiteSpace())
            {
                return new string[0];
            }

            // Lower-cased to compare with the lower-cased matches; it becomes null when blank, so
            // nothing is excluded.
            excludeSource = excludeSource.IsNullOrWhiteSpace() ? null : excludeSource.ToLower();

            var sources = new List<string>();

            var regex = new Regex("data.((_|[a-z]|[A-Z])(\\w+)*)", RegexOptions.IgnoreCase);
            var matches = regex.Matches(script);
            foreach (Match match in matches)
            {
                var source = match.Value.Replace("data.", string.Empty).ToLower();
                // The Contains check keeps the first occurrence and drops repeats, such as a
                // second data.orders.
                if (source != excludeSource && !sources.Contains(source))
                {
                    sources.Add(source);
                }
            }

            return sources.ToArray();
        }

        /// <summary>
        /// Returns at the first data.&lt;name&gt; match that, with the data. prefix removed and
        /// lower-cased, equals the lower-cased source. A null source is compared as an empty
        /// string.
        /// </summary>
        public static bool ContainsReferencedSource(string script, string source)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                var regex = new Regex("data.((_|[a-z]|[A-Z])(\\w+)*)", RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);
                var searchedSourceLower = source?.ToLower() ?? string.Empty;
                foreach (Match match in matches)
                {
                    if (match.Value.Replace("data.", string.Empty).ToLower() == searchedSourceLower)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any screens['Screen'].Member reference, on any screen, names control, compared
        /// in lower case. A null or empty control returns false without scanning.
        /// </summary>
        public static bool ContainsReferencedControl(string script, string control)
        {
            string searchedControlLower = control?.ToLower() ?? string.Empty;
            if (searchedControlLower.Length > 0 && script.IsNotNullOrWhiteSpace())
            {
                var matches = ReferencedControlRegex.Matches(script);
                foreach (Match match in matches)
                {
                    if (match.Groups["member"].Value.ToLowerInvariant() == searchedControlLower)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the first segment after data. in every data access chain, without any indexer,
        /// in a case-insensitive set so Orders and orders count once. "data.Orders[2].Total" yields
        /// Orders, while a bare data or a chain starting with data[ adds nothing.
        /// </summary>
        public static IEnumerable<string> TryExtractReferencedSources(string script)
        {
            var sources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (string.IsNullOrWhiteSpace(script))
            {
                return sources;
            }

            // Matches data followed by any run of [..] indexers and .member segments, so a whole
            // access chain comes back as one match.
            var regex = new Regex(@"data(?:\[[^\]]+\]|\.\w+)*", RegexOptions.IgnoreCase);
            var matches = regex.Matches(script);

            foreach (Match match in matches)
            {
                string matchValue = match.Value;

                if (matchValue.StartsWith("data.", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = matchValue.Substring("data.".Length).Split('.');
                    if (parts.Length > 0)
                    {
                        string source = parts[0].Split('[')[0];
                        if (!string.IsNullOrWhiteSpace(source))
                        {
                            sources.Add(source);
                        }
                    }
                }
            }

            return sources;
        }

        /// <summary>
        /// Renames a data source in every access chain whose first segment equals oldSource,
        /// ignoring case, unless that name equals excludeSource. With oldSource Orders and
        /// newSource Sales, "data.Orders[0].Total" becomes "data.Sales[0].Total". When nothing
        /// changes it returns false with a null newScript.
        /// </summary>
        public static bool TryReplaceReferencedSource(string script, string excludeSource, string oldSource, string newSource, out string newScript)
        {
            newScript = null;

            if (string.IsNullOrWhiteSpace(script))
            {
                return false;
            }

            excludeSource = string.IsNullOrWhiteSpace(excludeSource)
                ? null 
                : excludeSource.ToLower();

            var regex = new Regex(@"data(?:\[[^\]]+\]|\.\w+)*", RegexOptions.IgnoreCase);
            var matches = regex.Matches(script);

            bool replaced = false;
            var scriptBuilder = new StringBuilder();
            // Start of the part of script not yet copied; text between rewritten matches is copied
            // verbatim from here.
            int offset = 0;

            foreach (Match match in matches)
            {
                string fullMatch = match.Value;
                // A match without a member after "data", such as a bare "data", is skipped.
                if (!fullMatch.StartsWith("data.", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string[] parts = fullMatch.Substring("data.".Length)
                                          .Split('.');

                if (parts.Length > 0)
                {
                    bool changed = false;

                    string firstPart = parts[0];
                    string name = firstPart.Split('[')[0];
                    
                    if (!string.Equals(name, excludeSource, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(name, oldSource, StringComparison.OrdinalIgnoreCase))
                    {
                        // Keeps whatever follows the name inside the first segment, such as an
                        // indexer [0], and attaches it to the new name.
                        string suffix = firstPart.Substring(name.Length);
                        parts[0] = newSource + suffix;
                        changed = true;
                    }

                    if (changed)
                    {
                        // The prefix is written as lower-case data., so a match spelled
                        // Data.Orders comes out as data.Sales.
                        string replacement = "data." + string.Join(".", parts);
                        // Only this occurrence of the chain is rewritten, at its match offset.
                        scriptBuilder.Append(script, offset, match.Index - offset).Append(replacement);
                        offset = match.Index + match.Length;
                        replaced = true;
                    }
                }
            }

            if (replaced)
            {
                // Copies the text after the last rewritten match; matches that were not rewritten
                // are already inside the copied ranges.
                scriptBuilder.Append(script[offset..]);
                newScript = scriptBuilder.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles binding text of the form {...}. Inside the braces, the first run of word
        /// characters and [..] segments that equals oldSource, ignoring case, is replaced by
        /// newSource and the braces are restored, so "{Orders}" becomes "{Sales}". Only that first
        /// match changes; any other input returns false and null.
        /// </summary>
        public static bool TryReplaceBindingReferencedSource(string script, string oldSource, string newSource, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace()
                && script.StartsWith("{")
                && script.EndsWith("}"))
            {
                string bindingContent = script.Substring(1, script.Length - 2);

                var regex = new Regex(@"(?:\[[^\]]+\]|\w+)+", RegexOptions.IgnoreCase);

                foreach (Match match in regex.Matches(bindingContent))
                {
                    string[] parts = match.Value.Split('.');

                    if (parts.Length > 0
                        && parts.Last().Equals(oldSource, StringComparison.OrdinalIgnoreCase))
                    {
                        // Cuts oldSource's length off the end of the match and appends newSource.
                        string replacement =
                            match.Value.Substring(0, match.Value.Length - oldSource.Length)
                            + newSource;

                        bindingContent = bindingContent.Substring(0, match.Index) + replacement
                            + bindingContent.Substring(match.Index + match.Length);

                        newScript = "{" + bindingContent + "}";
                        return true;
                    }
                }
            }

            newScript = null;
            return false;
        }

        /// <summary>
        /// Renames a column at the end of a data chain. It acts when the chain's source name equals
        /// source and is not excludeSource, and its last segment equals oldColumn, ignoring case;
        /// that segment becomes newColumn. Renaming Total to Amount turns "data.Orders[0].Total"
        /// into "data.Orders[0].Amount".
        /// </summary>
        public static bool TryReplaceReferencedSourceColumn(string script, string excludeSource, string source, string oldColumn, string newColumn, out string newScript)
        {
            newScript = null;

            if (string.IsNullOrWhiteSpace(script))
            {
                return false;
            }

            excludeSource = string.IsNullOrWhiteSpace(excludeSource)
                ? null 
                : excludeSource.ToLower();

            // The pattern requires a trailing .member. For data.Orders the parts array holds only
            // Orders, so the parts.Length > 1 test keeps a source name from being taken as a
            // column.
            var regex = new Regex(@"data(?:\[[^\]]+\]|\.\w+)*\.\w+", RegexOptions.IgnoreCase);
            var matches = regex.Matches(script);

            bool replaced = false;
            var scriptBuilder = new StringBuilder();
            int offset = 0;

            foreach (Match match in matches)
            {
                string fullMatch = match.Value;
                string[] parts = fullMatch.Substring("data.".Length).Split('.');

                if (parts.Length > 0)
                {
                    bool changed = false;

                    string firstPart = parts[0];
                    string name = firstPart.Split('[')[0];

                    if (!string.Equals(name, excludeSource, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(name, source, StringComparison.OrdinalIgnoreCase)
                        && parts.Length > 1
                        && string.Equals(parts[^1], oldColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        parts[^1] = newColumn;
                        changed = true;
                    }

                    if (changed)
                    {
                        string replacement = "data." + string.Join(".", parts);
                        scriptBuilder.Append(script, offset, match.Index - offset).Append(replacement);
                        offset = match.Index + match.Length;
                        replaced = true;
                    }
                }
            }

            if (replaced)
            {
                scriptBuilder.Append(script[offset..]);
                newScript = scriptBuilder.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Renames a flow referenced as flows.&lt;name&gt; or reloadflows.&lt;name&gt;, ignoring
        /// case, unless it equals excludeFlow. Every occurrence of each matched spelling is
        /// replaced at once, and a reloadflows reference is rewritten with the flows. prefix.
        /// </summary>
        public static bool TryReplaceReferencedFlow(string script, string excludeFlow, string oldFlow, string newFlow, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                excludeFlow = excludeFlow.IsNullOrWhiteSpace() ? null : excludeFlow.ToLower();

                var regex = new Regex("((flows|reloadflows).((_|[a-z]|[A-Z])(\\w+)*))", RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);
                var replacedFlows = new List<string>();

                foreach (Match match in matches)
                {
                    // Strips the lower-case prefixes and lowers the name. The replacedFlows list
                    // keeps a name from being processed again by later matches whose occurrences
                    // were already rewritten.
                    var foundFlow = match.Value.Replace("reloadflows.", string.Empty).Replace("flows.", string.Empty).ToLower();
                    if (!replacedFlows.Contains(foundFlow) &&
                        !foundFlow.Equals(excludeFlow, StringComparison.OrdinalIgnoreCase) &&
                        foundFlow.Equals(oldFlow, StringComparison.OrdinalIgnoreCase))
                    {
                        // The lookahead (?!\w) stops a match inside a longer name, so renaming
                        // flows.Load leaves flows.Loader alone.
                        script = Regex.Replace(script, Regex.Escape(match.Value) + @"(?!\w)", _ => $"flows.{newFlow}");
                        replacedFlows.Add(foundFlow);
                    }
                }

                if (replacedFlows.Count > 0)
                {
                    newScript = script;
                    return true;
                }
            }

            newScript = null;
            return false;
        }

        /// <summary>
        /// Renames calls to a function. Each identifier of two or more characters followed by
        /// optional whitespace and an opening parenthesis is compared with oldFunction, ignoring
        /// case. Each distinct matched call text, such as "calc (", is rewritten wherever it
        /// occurs, with the name swapped and the spacing kept.
        /// </summary>
        public static bool TryReplaceReferencedFunction(string script, string oldFunction, string newFunction, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                var regex = new Regex("((_|[a-z]|[A-Z])(_|[a-z]|[A-Z]|[0-9])+)(\\s*)\\(", RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);
                var replacedFunctions = new List<string>();
                var oldLower = oldFunction.ToLowerInvariant();

                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        var name = match.Groups[1].Value;
                        if (name.ToLowerInvariant() == oldLower)
                        {
                            var replace = match.Value.ReplaceCaseInsensitive(oldFunction, newFunction);
                            if (!replacedFunctions.Contains(match.Value)
                                && name.Equals(oldFunction, StringComparison.OrdinalIgnoreCase))
                            {
                                // The lookbehind (?<![A-Za-z0-9_]) prevents rewriting the tail of
                                // a longer name, so renaming calc leaves mycalc( untouched.
                                script = Regex.Replace(script, @"(?<![A-Za-z0-9_])" + Regex.Escape(match.Value), _ => replace);
                                replacedFunctions.Add(match.Value);
                            }
                        }
                    }
                }

                if (replacedFunctions.Count > 0)
                {
                    newScript = script;
                    return true;
                }
            }

            newScript = null;
            return false;
        }

        /// <summary>
        /// Renames a screen referenced as screens['Old'] or showscreen("Old"), with either quote
        /// style and optional spaces. The name is escaped, so screen names containing regex
        /// characters match literally.
        /// </summary>
        public static bool TryReplaceReferencedScreen(string script, string oldScreen, string newScreen, out string newScript)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                newScript = null;
                return false;
            }

            string pattern =
                @"(screens|showscreen)(\s)*[\[\(](\s)*([\'\""])"
                + Regex.Escape(oldScreen)
                + @"([\'\""])(\s)*[\]\)]";
            // Only the text of each matched reference is edited, and the return value reports
            // whether the script changed at all.
            newScript = Regex.Replace(
                script,
                pattern,
                m => m.Value.Replace(oldScreen, newScreen),
                RegexOptions.IgnoreCase);

            return newScript != script;
        }


        /// <summary>
        /// Renames a control reached through screens['Screen'].Control, only when both the screen
        /// and the control names match, ignoring case. Only the control group is replaced, so
        /// quotes and spacing elsewhere are copied unchanged. With screen Main and newControl
        /// btnSave, "screens['Main'].btnOk" becomes "screens['Main'].btnSave".
        /// </summary>
        public static bool TryReplaceReferencedControl(string script, string screenName, string oldControl, string newControl, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                var regex = new Regex(@"screens\s*\[\s*['""](?<screen>[_a-zA-Z]\w*)['""]\s*\]\s*\.\s*(?<control>[_a-zA-Z]\w*)",
                    RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);
                var scriptBuilder = new StringBuilder();
                int offset = 0;
                bool patched = false;
                foreach (Match match in matches)
                {
                    var screenMatch = match.Groups["screen"];
                    var controlMatch = match.Groups["control"];

                    if (screenMatch.Value.Equals(screenName, StringComparison.OrdinalIgnoreCase)
                        && controlMatch.Value.Equals(oldControl, StringComparison.OrdinalIgnoreCase))
                    {
                        // Copies up to the control name's own index rather than the whole match's
                        // index, so the screens['Main']. part is kept.
                        scriptBuilder.Append(script.Substring(offset, controlMatch.Index - offset));
                        scriptBuilder.Append(newControl);
                        offset = controlMatch.Index + controlMatch.Length;
                        patched = true;
                    }
                }

                if (patched)
                {
                    scriptBuilder.Append(script[offset..]);
                    newScript = scriptBuilder.ToString();
                    return true;
                }
            }

            newScript = null;
            return false;
        }

        /// <summary>
        /// Scans parameter blocks with the same marker rules as EvalParameter and returns true as
        /// soon as a block's trimmed name equals elementName, ignoring case. There is no exception
        /// handler here, so malformed markers throw InvalidOperationException to the caller.
        /// </summary>
        public static bool ContainsReferencedSourceInParameterCode(string text, string elementName)
        {
            string str = (text ?? string.Empty) + "\n\n";
            bool isCode = false;

            var code = new StringBuilder();

            elementName = elementName?.ToLowerInvariant() ?? string.Empty;

            for (int i = 0; i < str.Length - 2; i++)
            {
                if (str[i] == '#' && str[i + 1] == '[')
                {
                    if (str[i + 2] == '[')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Parameter blocks not defined correctly.");
                        }
                        code.Append("#[");
                        i += 2;
                    }
                    else
                    {
                        if (isCode)
                        {
                            throw new InvalidOperationException("Nested Parameter blocks not allowed.");
                        }
                        isCode = true;
                        i++;
                    }
                }
                else if (str[i] == ']' && str[i + 1] == ']' && str[i + 2] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    code.Append("]#");
                    i += 2;
                }
                else if (str[i] == ']' && str[i + 1] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    isCode = false;
                    i++;

                    var foundName = code.ToString().Trim().ToLowerInvariant();
                    if (foundName == elementName)
                    {
                        return true;
                    }

                    code.Length = 0;
                }
                else if (isCode)
                {
                    code.Append(str[i]);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the trimmed, lower-cased name of every parameter block, in order and with
        /// duplicates kept. Malformed markers throw InvalidOperationException, since nothing here
        /// catches it.
        /// </summary>
        public static IList<string> GetReferencedSourcesInParameterCode(string text)
        {
            var sources = new List<string>();

            string str = (text ?? string.Empty) + "\n\n";
            bool isCode = false;

            var code = new StringBuilder();

            for (int i = 0; i < str.Length - 2; i++)
            {
                if (str[i] == '#' && str[i + 1] == '[')
                {
                    if (str[i + 2] == '[')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Parameter blocks not defined correctly.");
                        }
                        code.Append("#[");
                        i += 2;
                    }
                    else
                    {
                        if (isCode)
                        {
                            throw new InvalidOperationException("Nested Parameter blocks not allowed.");
                        }
                        isCode = true;
                        i++;
                    }
                }
                else if (str[i] == ']' && str[i + 1] == ']' && str[i + 2] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    code.Append("]#");
                    i += 2;
                }
                else if (str[i] == ']' && str[i + 1] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    isCode = false;
                    i++;

                    var parameterName = code.ToString().Trim().ToLowerInvariant();
                    sources.Add(parameterName);

                    code.Length = 0;
                }
                else if (isCode)
                {
                    code.Append(str[i]);
                }
            }

            return sources;
        }

        /// <summary>
        /// Rewrites each parameter block whose trimmed name equals oldParameter, ignoring case, to
        /// #[newParameter]#, and copies text outside blocks as is. It returns true with the new
        /// text only when at least one block matched; malformed markers throw.
        /// </summary>
        public static bool TryReplaceParameters(string text, string oldParameter, string newParameter, out string newText)
        {
            string str = (text ?? string.Empty) + "\n\n";
            bool isCode = false;

            var completeText = new StringBuilder();
            bool replaced = false;

            var code = new StringBuilder();

            oldParameter = oldParameter?.ToLowerInvariant() ?? string.Empty;

            for (int i = 0; i < str.Length - 2; i++)
            {
                if (str[i] == '#' && str[i + 1] == '[')
                {
                    if (str[i + 2] == '[')
                    {
                        if (!isCode)
                        {
                            throw new InvalidOperationException("Parameter blocks not defined correctly.");
                        }
                        code.Append("#[");
                        i += 2;
                    }
                    else
                    {
                        if (isCode)
                        {
                            throw new InvalidOperationException("Nested Parameter blocks not allowed.");
                        }
                        isCode = true;
                        i++;
                    }
                }
                else if (str[i] == ']' && str[i + 1] == ']' && str[i + 2] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    code.Append("]#");
                    i += 2;
                }
                else if (str[i] == ']' && str[i + 1] == '#')
                {
                    if (!isCode)
                    {
                        throw new InvalidOperationException("Parameter blocks not defined correctly.");
                    }
                    isCode = false;
                    i++;

                    var foundName = code.ToString().Trim().ToLowerInvariant();
                    if (foundName == oldParameter)
                    {
                        replaced = true;
                        completeText.Append("#[").Append(newParameter).Append("]#");
                    }
                    else
                    {
                        // Blocks that do not match are written back with their trimmed,
                        // lower-cased name, so #[ Speed ]# becomes #[speed]# in the returned text.
                        completeText.Append("#[").Append(foundName).Append("]#");
                    }

                    code.Length = 0;
                }
                else if (isCode)
                {
                    code.Append(str[i]);
                }
                else
                {
                    completeText.Append(str[i]);
                }
            }

            if (replaced)
            {
                newText = completeText.ToString();
                return true;
            }

            newText = null;
            return false;
        }

        /// <summary>
        /// Builds a message naming the scripts that use the screen; a null package or no uses gives
        /// an empty message.
        /// </summary>
        public static string GetScreenInScriptsUsageMessage(PackageInfo package, string screenTitle)
        {
            List<string> usedInScriptNames = package?.GetScreenUsedInScriptFileNames(screenTitle) ?? new List<string>();
            return GenerateObjectUsedMessage(usedInScriptNames, ResourcesHelper.GetValue("MainWindow_TheScreenIsUsedInTheScript_"));
        }

        public static string GetElementInScriptsUsageMessage(PackageInfo package, string elementName)
        {
            List<string> usedInScriptNames = package?.GetElementUsedInScriptFileNames(elementName) ?? new List<string>();
            return GenerateObjectUsedMessage(usedInScriptNames, ResourcesHelper.GetValue("MainWindow_TheVariableIsUsedInTheScript_"));
        }

        public static string GetFlowInScriptsUsageMessage(PackageInfo package, string functionName)
        {
            return GetFlowInScriptsUsageMessage(package, functionName, out _);
        }

        /// <summary>
        /// Also hands the looked-up script names to the caller through the out parameter.
        /// </summary>
        public static string GetFlowInScriptsUsageMessage(PackageInfo package, string functionName, out List<string> usedInScriptNames)
        {
            usedInScriptNames = package?.GetFlowUsedInScriptFileNames(functionName) ?? new List<string>();
            return GenerateObjectUsedMessage(usedInScriptNames, ResourcesHelper.GetValue("MainWindow_TheFlowIsUsedInTheScript_"));
        }

        public static string GetFunctionInScriptsUsageMessage(PackageInfo package, string functionName)
        {
            List<string> usedInScriptNames = package?.GetFunctionUsedInScriptFileNames(functionName) ?? new List<string>();
            return GenerateObjectUsedMessage(usedInScriptNames, ResourcesHelper.GetValue("MainWindow_TheFunctionIsUsedInTheScript_"));
        }

        /// <summary>
        /// Gathers the script names that use any variable under the folder, taking each leaf node's
        /// Data as a variable name.
        /// </summary>
        public static string GetFolderVariablesInScriptsUsageMessage(PackageInfo package, TreeViewNodeItem treeViewNodeItem)
        {
            var elementNames = treeViewNodeItem.GetLeafDescendants().Select(a => a.Data).ToList();

            var usedInScriptNames = new List<string>();

            foreach (string name in elementNames)
            {
                List<string> usedNames = package?.GetElementUsedInScriptFileNames(name) ?? new List<string>();

                usedInScriptNames.AddRange(usedNames);
                // De-duplicated after each element so that the count below counts distinct
                // scripts.
                usedInScriptNames = usedInScriptNames.Distinct().ToList();

                // GenerateObjectUsedMessage shows at most three names, so the search stops once
                // three distinct ones are known. The last AddRange can push the count past three,
                // which then adds the trailing ellipsis.
                if(usedInScriptNames.Count >= 3) break;
            }

            return GenerateObjectUsedMessage(usedInScriptNames, ResourcesHelper.GetValue("MainWindow_TheVariablesInThisFolderAreUsedInTheScript_"));
        }

        /// <summary>
        /// Builds the resource text, a space, the first three names separated by commas, and ...
        /// when there are more than three, followed by two line breaks. For ["A", "B", "C", "D"]
        /// this gives "&lt;text&gt; A, B, C, ..." and two newlines; an empty list gives an empty
        /// string.
        /// </summary>
        public static string GenerateObjectUsedMessage(List<string> usedInScriptNames, string errorMessage)
        {
            var message = string.Empty;
            if (usedInScriptNames.Count > 0)
            {
                message = errorMessage + " ";
                foreach (var name in usedInScriptNames.Take(3))
                {
                    message = message + name + ", ";
                }

                if (usedInScriptNames.Count > 3)
                {
                    message = message + "...";
                }

                // TrimEnd removes the last ", " separator; the ellipsis ends in dots, so nothing
                // after it is trimmed.
                message = message.TrimEnd(new[] {',', ' '}) + Environment.NewLine + Environment.NewLine;
            }

            return message;
        }

        /// <summary>
        /// Upgrades every script in the package that starts reload flows. Block XML is updated
        /// through BlocksXmlUpdater, and script text goes through TryReplaceOldReloadFlow. File
        /// scripts are read from and written back to the unpacked resources folder, while inline
        /// scripts are updated in memory. Nothing runs without flows or a folder path.
        /// </summary>
        public static void UpdateOldReloadFlowExecutionUsedInScripts(PackageInfo package, string tempPackageResourcesFolderPath)
        {
            if (package != null && package.Flows.Count > 0 && tempPackageResourcesFolderPath.IsNotNullOrWhiteSpace())
            {
                foreach (var screenScriptInfo in package.GetScripts<ScriptInfo>())
                {
                    // Set when either the blocks or the text changed; once set by the blocks pass,
                    // it also causes the text to be written back.
                    bool screenScriptInfoChanged = false;
                    var isFileScript = false;
                    string filePath = null;
                    string script = null;

                    // Item3 of each tuple from GetScripts holds the script itself.
                    var foundScriptInfo = screenScriptInfo.Item3;
                    
                    if (foundScriptInfo.ContainsBlocksDefinition())
                    {
                        var blocksXmlUpdater = new BlocksXmlUpdater(foundScriptInfo.ReadBlocksDefinition());
                        screenScriptInfoChanged = blocksXmlUpdater.ReplaceReloadFlowLoadBlock(package.Flows);
                        if(screenScriptInfoChanged)
                        {
                            foundScriptInfo.SaveBlocksDefinition(blocksXmlUpdater.Xml);
                        }
                    }

                    if (foundScriptInfo is FileScriptInfo)
                    {
                        isFileScript = true;
                        filePath = tempPackageResourcesFolderPath is null ? Path.Combine(tempPackageResourcesFolderPath, foundScriptInfo.Name) 
                            : Path.Combine(tempPackageResourcesFolderPath, "Resources",foundScriptInfo.Name);
                        // File scripts are read before the text pass even when only their blocks
                        // changed.
                        script = System.IO.File.ReadAllText(filePath);
                    }
                    else
                    {
                        script = foundScriptInfo.Script;
                    }

                    if (TryReplaceOldReloadFlow(package.Flows, script, out var newScript))
                    {
                        script = newScript;
                        screenScriptInfoChanged = true;
                    }

                    if (screenScriptInfoChanged)
                    {
                        if (!isFileScript)
                        {
                            foundScriptInfo.Script = script;
                        }
                        else
                        {
                            System.IO.File.WriteAllText(filePath, script);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes every block element in each script's stored blocks XML to
        /// BlocksEditor.UpdateBlockXmlElementBeforeLoading, together with the designer version
        /// recorded in the manifest, and then saves the XML back.
        /// </summary>
        public static void UpdateBlockXmlElementsBeforeLoadingInScripts(PackageInfo package)
        {
            if (package == null) { return; }
            // A version string that does not parse leaves createdWithProductVersion at its
            // default, which is still passed on to the update.
            ProductVersion.TryParse(package.Manifest.CreatedDesignerVersion, out ProductVersion createdWithProductVersion);
            
            foreach (var screenScriptInfo in package.GetScripts<ScriptInfo>())
            {
                var foundScriptInfo = screenScriptInfo.Item3;

                if (foundScriptInfo.ContainsBlocksDefinition())
                {
                    string encodedXml = foundScriptInfo.ReadBlocksDefinition();
                    // The stored definition is Base64-encoded UTF-8 XML; empty decoded text skips
                    // the script.
                    string decodedXml = Encoding.UTF8.GetString(Convert.FromBase64String(encodedXml));
                    if (decodedXml.Length > 0)
                    {
                        var doc = XElement.Parse(decodedXml);
                        bool foundScriptInfoChanged = false;
                        
                        // Elements are matched by local name, so a namespace prefix does not
                        // matter, and ToArray fixes the list before any update changes the tree.
                        foreach (XElement xelement in doc.Descendants().Where(e => e.Name.LocalName == "block").ToArray())
                        {
                            BlocksEditor.UpdateBlockXmlElementBeforeLoading(xelement, createdWithProductVersion);
                            // Set for any block found, whether or not the update altered it, so
                            // any script with blocks is saved again.
                            foundScriptInfoChanged = true;
                        }

                        if (foundScriptInfoChanged)
                        {
                            // Saved without formatting and without repeated namespace
                            // declarations.
                            foundScriptInfo.SaveBlocksDefinition(doc.ToString(
                                SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts reloadflows.&lt;Flow&gt;.load() into a reload of the flow's list trigger
        /// followed by a start call. For a flow Orders whose list trigger is named OrdersList,
        /// "reloadflows.orders.load()" becomes "data.OrdersList.reloadandawait();
        /// flows.Orders.start()". Flows that are unknown or have no list trigger are left as
        /// written.
        /// </summary>
        private static bool TryReplaceOldReloadFlow(FlowInfoCollection flows, string script, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                var regex = new Regex("(reloadflows).((_|[a-z]|[A-Z])(\\w+)*).(load\\(\\))", RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);
                var replacedFlowNames = new List<string>();

                foreach (Match match in matches)
                {
                    string flowName = null;

                    if (match.Groups.Count > 2)
                    {
                        // Group 2 holds the flow name between reloadflows. and .load().
                        var flowNameGroup = match.Groups[2];
                        if (flowNameGroup != null)
                        {
                            flowName = flowNameGroup.Value;
                        }
                    }

                    if (flowName.IsNotNullOrWhiteSpace())
                    {
                        var foundFlow = flows.FirstOrDefault(f => (f?.Name ?? string.Empty).Equals(flowName, StringComparison.OrdinalIgnoreCase));
                        if (foundFlow != null && !replacedFlowNames.Contains(foundFlow.Name))
                        {
                            var listTriggerInfo = foundFlow.Triggers.FirstOrDefault(t => t is ListFlowTriggerInfo) as ListFlowTriggerInfo;
                            if (listTriggerInfo != null)
                            {
                                // Lower-cased first so the case-sensitive Replace calls below find
                                // reloadflows., the lowered name and load() however the script
                                // spelled them. The name is then restored to the flow's declared
                                // spelling.
                                string replacer = match.Value.ToLowerInvariant();
                                replacer = $"data.{listTriggerInfo.Name}.reloadandawait(); " +
                                           replacer
                                               .Replace("reloadflows.", "flows.")
                                               .Replace(flowName.ToLowerInvariant(), foundFlow.Name)
                                               .Replace("load()", "start()");
                                // Replaces every identical occurrence at once; the name is then
                                // recorded so later matches for the same flow are skipped.
                                script = script.Replace(match.Value, replacer);
                                replacedFlowNames.Add(foundFlow.Name);
                            }
                        }
                    }
                }

                if (replacedFlowNames.Count > 0)
                {
                    newScript = script;
                    return true;
                }
            }

            newScript = null;
            return false;
        }

        /// <summary>
        /// Maps a script category tag to an action that runs the matching view-model command. The
        /// resolver is called with the tag only when the action runs, and its node becomes the
        /// command parameter. Tags that are not listed return null.
        /// </summary>
        public static Action GetScriptCommand(string scriptTag, MainWindowViewModel vm, Func<string, TreeViewNodeItem> scriptRootResolver)
        {
            switch (scriptTag)
            {
                case "Endless":
                    return () => vm.AddEndlessTimerCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "OnceAfterDelay":
                    return () => vm.AddOnceAfterDelayTimerCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "Scheduled":
                    return () => vm.AddScheduledTimerCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "Manual":
                    return () => vm.AddManualTimerCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "Swipe":
                    return () => vm.AddGlobalEventSwipeCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "ScreenClicked":
                    return () => vm.EditGlobalEventScreenClickedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "KeyPressed":
                    return () => vm.EditGlobalEventKeyPressedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "KeyInput":
                    return () => vm.EditGlobalEventKeyInputCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "CallIncoming":
                    return () => vm.EditGlobalEventSipCallIncomingCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "CallStarted":
                    return () => vm.EditGlobalEventSipCallStartedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "CallEnded":
                    return () => vm.EditGlobalEventSipCallEndedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "DialSignalReceived":
                    return () => vm.EditGlobalEventSipCallDtmfSignalReceivedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "Function":
                    return () => vm.AddFunctionScriptCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "OnScreenActivation":
                    return () => vm.AddActivationScriptCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "AfterDataReload":
                    return () => vm.AddRefreshedScriptCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "ScriptError":
                    return () => vm.EditGlobalEventScriptErrorCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                case "ReloadOfDataSourceFailed":
                    return () => vm.EditGlobalEventDataSourceUpdateFailedCommand.Execute(scriptRootResolver.Invoke(scriptTag));
                default:
                    return null;
            }
        }
    }
}
