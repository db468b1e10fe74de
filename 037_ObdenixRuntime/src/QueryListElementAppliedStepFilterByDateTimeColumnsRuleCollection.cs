/*
 * Parses a text list of date-time filter rules into an observable collection, keeping each rule
 * that parses and logging rules with too few fields or that throw.
 */
using System;
using System.Collections.ObjectModel;
using Obdenix.Common;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

public class QueryListElementAppliedStepFilterByDateTimeColumnsRuleCollection : ObservableCollection<
    QueryListElementAppliedStepFilterByDateTimeColumnsRule>
{
    public static QueryListElementAppliedStepFilterByDateTimeColumnsRuleCollection Parse(
        string text,
        bool legacyIgnoreTime = false)
    {
        var collection = new QueryListElementAppliedStepFilterByDateTimeColumnsRuleCollection();
        // Null or whitespace text returns an empty collection.
        if (text.IsNotNullOrWhiteSpace())
        {
            // Rules are separated by '|', and empty segments from doubled or trailing separators
            // are dropped, so "<rule>||" yields one rule.
            var rules = text.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var rule in rules)
            {
                // Empty fields are kept so positions stay fixed: 0 left, 1 operator, 2 right, 3
                // left format, 4 right format, 5 optional ignore-time flag.
                var parts = rule.Split(new[] {';'}, StringSplitOptions.None);
                if (parts.Length < 5)
                {
                    Log.Warning("Filter rule '" + rule + "' is not valid.");
                }
                else
                {
                    try
                    {
                        // A rule whose operator name does not parse is skipped without any log
                        // entry, unlike a rule with too few fields.
                        if (Enum.TryParse<QueryListElementAppliedStepFilterByDateTimeColumnsOperators>(parts[1],
                                out var op))
                        {
                            var r = new QueryListElementAppliedStepFilterByDateTimeColumnsRule
                            {
                                Left = parts[0],
                                Operator = op,
                                Right = parts[2],
                                LeftFormat = parts[3],
                                RightFormat = parts[4]
                            };
                            // Only a sixth field equal to "true" in any casing sets IgnoreTime;
                            // five-field rules take legacyIgnoreTime instead.
                            r.IgnoreTime = parts.Length > 5 ? string.Equals(parts[5], "true", StringComparison.OrdinalIgnoreCase) : legacyIgnoreTime;
                            collection.Add(r);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
        }

        return collection;
    }
}
