/*
 * Holds date/time filter rules and converts between them and their text form. Rules are joined by
 * '|', and each rule is a set of ';'-separated fields. Parse logs or skips entries it cannot use
 * instead of failing, so the result may hold fewer rules than the text.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels;

class QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection : ObservableCollection<QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule>
{
    public string ToStringRepresentation()
    {
        var buffer = new StringBuilder();
        foreach (var item in this)
        {
            buffer.Append(item.ToStringRepresentation()).Append("|");
        }
        // TrimEnd drops the final separator, and an empty collection yields an empty string.
        return buffer.ToString().TrimEnd('|');
    }

    public static QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection Parse(string text, bool legacyIgnoreTime = false)
    {
        var result = new QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection();
        if (text.IsNotNullOrWhiteSpace())
        {
            // Empty segments, such as the one in "a||b", are dropped.
            foreach (var item in text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var itemSplit = item.Split(new[] { ';' });
                // Entries with fewer than three fields are logged as warnings and skipped.
                if (itemSplit.Length < 3)
                {
                    LogHelper.Warning($"Filter rule '{item}' is not valid.");
                }
                else
                {
                    try
                    {
                        QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators op;
                        // An operator name that matches no enum member skips the entry without any
                        // log entry.
                        if (Enum.TryParse(itemSplit[1], out op))
                        {
                            var newRule = new QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule()
                            {
                                Left = itemSplit[0],
                                Operator = op,
                                Right = itemSplit[2]
                            };

                            // Five or more fields supply the two formats, while three fields leave
                            // both formats empty.
                            if (itemSplit.Length > 3)
                            {
                                newRule.LeftFormat = itemSplit[3];
                                newRule.RightFormat = itemSplit[4];
                            }
                            else
                            {
                                newRule.LeftFormat = string.Empty;
                                newRule.RightFormat = string.Empty;
                            }

                            // The sixth field counts as true only when it equals "true", ignoring
                            // case. With five fields or fewer, the caller's legacyIgnoreTime is
                            // used.
                            newRule.IgnoreTime = itemSplit.Length > 5 ? string.Equals(itemSplit[5], "true", StringComparison.OrdinalIgnoreCase) : legacyIgnoreTime;
                            result.Add(newRule);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception while building a rule is logged, only that entry is lost,
                        // and the remaining entries are still parsed.
                        LogHelper.Error(exc);
                    }
                }
            }
        }
        return result;
    }
}
