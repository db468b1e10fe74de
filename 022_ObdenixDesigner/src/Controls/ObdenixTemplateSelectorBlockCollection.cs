/*
 * Chooses a template name from property values and stores the choice rules as text. TryExecute
 * walks the blocks in order and returns the name of the first block whose rules all pass. Rules
 * look up a property by column name and compare its value with the rule's value text, with the
 * comparison chosen by the property's element type. Blocks are serialized with '|' between them,
 * and Parse splits each block on '#' into a name and a rule text.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class ObdenixTemplateSelectorBlockCollection : ObservableCollection<ObdenixTemplateSelectorBlock>
{
    /// <summary>
    /// With null or empty properties the method returns false and a null name. A block with no
    /// rules passes at once, because result starts true.
    /// </summary>
    public bool TryExecute(DataElementInfoCollection properties, out string templateName)
    {
        if ((properties?.Count ?? 0) > 0)
        {
            foreach (var block in this)
            {
                var result = true;
                foreach (var rule in block.Rules)
                {
                    var property = properties[rule.ColumnName];
                    // A null property fails every type check and lands in the final else, which
                    // fails the rule.
                    if (property is StringElementInfo)
                    {
                        var v1 = property.Value as string;
                        var v2 = rule.Value;
                        if (v2 != null)
                        {
                            // Strings support only EQ and NE, using an ordinal, case-sensitive
                            // compare; any other operator fails the rule.
                            if (!((rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ && string.Equals(v1, v2)) ||
                                  (rule.Operator == ObdenixTemplateSelectorRuleOperators.NE && !string.Equals(v1, v2))))
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else if (property is NumberElementInfo)
                    {
                        // The property value must be a boxed double for this cast.
                        var v1 = (double)property.Value;
                        // Invariant culture makes "10.5" mean ten and a half whatever the user's
                        // locale. Text that does not parse fails the rule.
                        if (double.TryParse(rule.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var v2))
                        {
                            // For example, a value of 12 and a rule GT "10" give 12 > 10, so the
                            // rule passes, while LT "10" would fail it.
                            if
                            (
                                !(
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.LT && v1 < v2) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.LE && v1 <= v2) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ && v1 == v2) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.NE && v1 != v2) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.GE && v1 >= v2) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.GT && v1 > v2)
                                )
                            )
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else if (property is BooleanElementInfo)
                    {
                        var v1 = (bool)property.Value;
                        // bool.TryParse accepts "true" or "False" in any letter case; only EQ and
                        // NE are supported.
                        if (bool.TryParse(rule.Value, out var v2))
                        {
                            if (!((rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ && v1 == v2) ||
                                  (rule.Operator == ObdenixTemplateSelectorRuleOperators.NE && v1 != v2)))
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        // A property of any other element type cannot pass a rule.
                        result = false;
                    }
                    // The first failing rule ends the check of this block, and the next block is
                    // tried.
                    if (!result) break;
                }
                if (result)
                {
                    templateName = block.TemplateName;
                    return true;
                }
            }
        }

        templateName = null;
        return false;
    }

    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var block in this)
        {
            sb.Append(block.ToStringRepresentation()).Append("|");
        }
        // The trailing '|' is trimmed, so an empty collection serializes to an empty string.
        return sb.ToString().TrimEnd('|');
    }

    public static ObdenixTemplateSelectorBlockCollection Parse(string text)
    {
        var result = new ObdenixTemplateSelectorBlockCollection();

        if (text.IsNotNullOrWhiteSpace())
        {
            var groups = text.Split(['|'], StringSplitOptions.RemoveEmptyEntries);
            foreach (var group in groups)
            {
                // Empty parts are removed, so "Name#" yields one part and is rejected as invalid.
                var items = group.Split(['#'], StringSplitOptions.RemoveEmptyEntries);
                if (items.Length != 2)
                {
                    LogHelper.Warning($"Template selection block '{group}' is not valid.");
                    continue;
                }

                try
                {
                    var newGroup = new ObdenixTemplateSelectorBlock();

                    if (items[0].IsNotNullOrWhiteSpace())
                    {
                        newGroup.TemplateName = items[0];
                    }
                    else
                    {
                        // A blank template name drops the block silently.
                        continue;
                    }

                    if (items[1].IsNotNullOrWhiteSpace())
                    {
                        // If every rule text in the group is invalid, the block keeps an empty
                        // rule list, which TryExecute treats as a match.
                        newGroup.Rules = ObdenixTemplateSelectorRuleCollection.Parse(items[1]);
                    }
                    else
                    {
                        continue;
                    }

                    result.Add(newGroup);
                }
                catch (Exception ex)
                {
                    // Errors are logged, and only this block is lost.
                    LogHelper.Error(ex);
                }
            }
        }
        return result;
    }
}
