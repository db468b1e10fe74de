/*
 * Holds the rules of one template selector block, joins them with '~', and parses that text back.
 * Each rule needs three ';' fields: a column name, an operator name and an encoded value. A wrong
 * field count is logged, while a blank column or unknown operator drops the rule without a log
 * entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class ObdenixTemplateSelectorRuleCollection : ObservableCollection<ObdenixTemplateSelectorRule>
{
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var rule in this)
        {
            sb.Append(rule.ToStringRepresentation()).Append("~");
        }
        // The trailing '~' is trimmed, so an empty collection gives an empty string.
        return sb.ToString().TrimEnd('~');
    }

    public static ObdenixTemplateSelectorRuleCollection Parse(string text)
    {
        var result = new ObdenixTemplateSelectorRuleCollection();

        if (text.IsNotNullOrWhiteSpace())
        {
            var rules = text.Split(['~'], StringSplitOptions.RemoveEmptyEntries);
            foreach (var rule in rules)
            {
                // Without split options, empty fields are kept, so "Col;EQ;" has three fields and
                // an empty value.
                var items = rule.Split(';');
                if (items.Length != 3)
                {
                    LogHelper.Warning($"Template selection rule '{rule}' is not valid.");
                    continue;
                }

                try
                {
                    var newRule = new ObdenixTemplateSelectorRule();

                    if (items[0].IsNotNullOrWhiteSpace())
                    {
                        newRule.ColumnName = items[0];
                    }
                    else
                    {
                        // A blank column name drops the rule silently.
                        continue;
                    }

                    // An operator name that does not parse, e.g. a misspelling, drops the rule
                    // silently.
                    if (!Enum.TryParse(items[1], out ObdenixTemplateSelectorRuleOperators operatorValue))
                    {
                        continue;
                    }
                    newRule.Operator = operatorValue;

                    // Decode restores any separator characters that Encode escaped.
                    newRule.Value = ObdenixTemplateSelectorRule.Decode(items[2]);

                    result.Add(newRule);
                }
                catch (Exception ex)
                {
                    // Errors are logged, and only this rule is lost.
                    LogHelper.Error(ex);
                }
            }
        }
        return result;
    }
}
