/*
 * Evaluates the script parts of a constraint and returns a new constraint holding the results, or
 * the original object when nothing is scripted. The synchronous path calls the evaluator inline.
 * The asynchronous path first collects every script with its id from GetScripts, awaits each
 * evaluation once, and then runs the same private Resolve against the stored results. Script ids
 * are the caller's id plus a suffix, so GetScripts and Resolve must derive them identically for
 * the lookup to find anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Resolves script placeholders embedded in element constraints (select values, number ranges, text regexes). The cloned constraint has
    /// its script fields cleared, so that the GUI and the data consumers only ever see the pure, statically defined constraints.
    /// </summary>
    public static class ConstraintScriptHelper
    {
        /// <summary>
        /// Number constraints report their own flag; regexes and select collections count as
        /// scripted when any text contains code, and every other or null constraint does not.
        /// </summary>
        public static bool IsScripted(ElementConstraint constraint)
        {
            switch (constraint?.Value)
            {
                case NumberConstraint nc:
                    return nc.IsScripted;

                case StringConstraintRegex regex:
                    return ScriptHelper.ContainsCode(regex.Regex);

                case ElementConstraintCollection col:
                    return col.Any(v => ScriptHelper.ContainsCode(v?.Value));

                default:
                    return false;
            }
        }

        /// <summary>
        /// Synchronously resolves all scripts. APIs that do not kick off network requests in their scripts may use this variant.
        /// </summary>
        public static ElementConstraint Resolve(ElementConstraint constraint, string id)
        {
            return Resolve(constraint, (text, scriptId) => ScriptHelper.EvalText(scriptId, text, false), id);
        }

        public static async Task<ElementConstraint> ResolveAsync(ElementConstraint constraint, string id)
        {
            if (!IsScripted(constraint))
            {
                return constraint;
            }

            // Ordinal keys match the exact id strings built below; a repeated id is evaluated only
            // once, and evaluations are awaited one after another.
            var results = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var (text, scriptId) in GetScripts(constraint, id))
            {
                if (!results.ContainsKey(scriptId))
                {
                    results.Add(scriptId, await ScriptHelper.EvalTextAsync(scriptId, text, false).ConfigureAwait(false));
                }
            }

            // The lookup ignores the text argument; an id missing from the results yields null,
            // which then falls back exactly like a failed script.
            return Resolve(constraint, (_, scriptId) => results.TryGetValue(scriptId, out var r) ? r : null, id);
        }

        private static ElementConstraint Resolve(ElementConstraint constraint, Func<string, string, string> evaluate, string id)
        {
            if (!IsScripted(constraint))
            {
                return constraint;
            }

            // Only Type is carried over; the value is rebuilt from resolved results.
            var resolved = new ElementConstraint { Type = constraint.Type };

            switch (constraint.Value)
            {
                case NumberConstraint nc:
                    // Each of min, max and tick size keeps its static value when its script is
                    // absent, fails or does not parse as a number.
                    resolved.Value = new NumberConstraint(
                        EvalNumber(nc.MinScript, nc.Min, evaluate, id + "_min"),
                        EvalNumber(nc.MaxScript, nc.Max, evaluate, id + "_max"),
                        EvalNumber(nc.TickSizeScript, nc.TickSize, evaluate, id + "_ticksize"));
                    break;

                case StringConstraintRegex regex:
                    var resolvedRegex = EvalText(regex.Regex, evaluate, id + "_regex");
                    // When evaluation yields nothing usable, the original regex text is kept.
                    resolved.Value = new StringConstraintRegex { Regex = resolvedRegex ?? regex.Regex };
                    break;

                case ElementConstraintCollection col:
                    var values = new ElementConstraintCollection();
                    var index = 0;
                    foreach (var entry in col)
                    {
                        var value = entry?.Value;
                        // Static entries are copied unchanged and are not split into lines.
                        if (!ScriptHelper.ContainsCode(value))
                        {
                            values.Add(new StringConstraintValue { Value = value });
                            continue;
                        }

                        // a select result may either be a literal text, or a line-separated list that is to be offered individually
                        foreach (var split in SplitValues(EvalText(value, evaluate, id + "_value" + index++)))
                        {
                            // The index grows only for scripted entries, as in GetScripts, so a
                            // scripted entry after two static ones still gets _value0; a failed
                            // script adds no entries at all.
                            values.Add(new StringConstraintValue { Value = split });
                        }
                    }

                    resolved.Value = values;
                    break;

                default:
                    return constraint;
            }

            return resolved;
        }

        /// <summary>
        /// Yields only the fields that contain code, using the same id suffixes and the same
        /// collection numbering as Resolve.
        /// </summary>
        private static IEnumerable<(string Text, string ScriptId)> GetScripts(ElementConstraint constraint, string id)
        {
            switch (constraint.Value)
            {
                case NumberConstraint nc:
                    if (ScriptHelper.ContainsCode(nc.MinScript))
                    {
                        yield return (nc.MinScript, id + "_min");
                    }

                    if (ScriptHelper.ContainsCode(nc.MaxScript))
                    {
                        yield return (nc.MaxScript, id + "_max");
                    }

                    if (ScriptHelper.ContainsCode(nc.TickSizeScript))
                    {
                        yield return (nc.TickSizeScript, id + "_ticksize");
                    }

                    break;

                case StringConstraintRegex regex:
                    if (ScriptHelper.ContainsCode(regex.Regex))
                    {
                        yield return (regex.Regex, id + "_regex");
                    }

                    break;

                case ElementConstraintCollection col:
                    var index = 0;
                    foreach (var entry in col)
                    {
                        if (ScriptHelper.ContainsCode(entry?.Value))
                        {
                            yield return (entry.Value, id + "_value" + index++);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Splits on any line break, trims each piece and drops blank ones, so "a\r\n\r\n b "
        /// yields "a" and "b"; null or empty input gives an empty sequence.
        /// </summary>
        public static IEnumerable<string> SplitValues(string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return Enumerable.Empty<string>();
            }

            return result.Split(ValueSeparators, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v.Length > 0);
        }

        private static string EvalText(string text, Func<string, string, string> evaluate, string scriptId)
        {
            if (!ScriptHelper.ContainsCode(text))
            {
                return text;
            }

            var result = evaluate(text, scriptId);
            if (ScriptHelper.ContainsCode(result))
            {
                // the script is not defined at all, or it contained a syntax error: neither the raw script nor moonsharp's error message makes for a sensible entry
                return null;
            }

            return result;
        }

        private static double EvalNumber(string script, double staticValue, Func<string, string, string> evaluate, string scriptId)
        {
            if (!ScriptHelper.ContainsCode(script))
            {
                return staticValue;
            }

            // Parsing is culture-invariant with NumberStyles.Any, so "1,000.5" reads as 1000.5; a
            // null result from EvalText fails the parse and keeps the static value.
            return double.TryParse(EvalText(script, evaluate, scriptId), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : staticValue;
        }

        /// <summary>
        /// The Windows line break is listed first so it is split as one separator rather than two.
        /// </summary>
        private static readonly string[] ValueSeparators = { "\r\n", "\n", "\r" };
    }
}
