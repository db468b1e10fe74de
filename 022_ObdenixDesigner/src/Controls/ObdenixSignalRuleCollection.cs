/*
 * Holds the rules of one signal, serializes them with '~' between rules, and parses that text
 * back. Each rule uses four ';' fields: a data type letter, an operator name, an encoded value and
 * a signal type name. A rule with the wrong field count is logged as a warning. A bad letter or
 * enum name drops the rule without a log entry. The three filter properties give views by data
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public class ObdenixSignalRuleCollection : ObservableCollection<ObdenixSignalRule>
{
    /// <summary>
    /// These are LINQ queries run again on each enumeration, so they always reflect the
    /// collection's current contents.
    /// </summary>
    public IEnumerable<ObdenixSignalRule> ForNumbers => this.Where(r => r.DataType == ObdenixSignalDataTypes.Number);
    public IEnumerable<ObdenixSignalRule> ForStrings => this.Where(r => r.DataType == ObdenixSignalDataTypes.String);
    public IEnumerable<ObdenixSignalRule> ForBooleans => this.Where(r => r.DataType == ObdenixSignalDataTypes.Boolean);

    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var rule in this)
        {
            sb.Append(rule.ToStringRepresentation()).Append("~");
        }
        // Trimming removes the '~' after the last rule; an empty collection yields an empty
        // string.
        return sb.ToString().TrimEnd('~');
    }

    public static ObdenixSignalRuleCollection Parse(string text)
    {
        var result = new ObdenixSignalRuleCollection();

        if (text.IsNotNullOrWhiteSpace())
        {
            // RemoveEmptyEntries skips blank segments such as those from a doubled "~~".
            var rules = text.Split(['~'], StringSplitOptions.RemoveEmptyEntries);
            foreach (var rule in rules)
            {
                // Empty fields are kept, so an empty encoded value still makes four fields.
                var items = rule.Split([';'], StringSplitOptions.None);
                // Anything other than four fields, e.g. a value holding a raw ';', is logged and
                // skipped.
                if (items.Length != 4)
                {
                    LogHelper.Warning($"Signal rule '{rule}' is not valid.");
                    continue;
                }

                try
                {
                    var newRule = new ObdenixSignalRule();

                    // The letter is matched case-insensitively, so "s" and "S" both mean String.
                    if (items[0].Equals("S", StringComparison.OrdinalIgnoreCase))
                    {
                        newRule.DataType = ObdenixSignalDataTypes.String;
                    }
                    else if (items[0].Equals("N", StringComparison.OrdinalIgnoreCase))
                    {
                        newRule.DataType = ObdenixSignalDataTypes.Number;
                    }
                    else if (items[0].Equals("B", StringComparison.OrdinalIgnoreCase))
                    {
                        newRule.DataType = ObdenixSignalDataTypes.Boolean;
                    }
                    else
                    {
                        // An unknown letter drops the rule silently, with no warning logged.
                        continue;
                    }

                    // Enum.TryParse also accepts numeric text such as "0". A name that fails to
                    // parse drops the rule silently.
                    if (!Enum.TryParse(items[1], out ObdenixSignalOperator operatorValue))
                    {
                        continue;
                    }
                    newRule.Operator = operatorValue;

                    // Decode reverses the encoding applied by
                    // ObdenixSignalRule.ToStringRepresentation.
                    newRule.Value = ObdenixSignalBlock.Decode(items[2]);

                    if (!Enum.TryParse(items[3], out ObdenixSignalTypes typeValue))
                    {
                        continue;
                    }
                    newRule.Type = typeValue;

                    result.Add(newRule);
                }
                catch (Exception ex)
                {
                    // Unexpected errors are logged, and only this rule is lost.
                    LogHelper.Error(ex);
                }
            }
        }
        return result;
    }
}
