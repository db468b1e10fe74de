/*
 * Chooses a DataTemplate for an item by testing a text-encoded list of rule blocks against the
 * item's typed properties. SelectTemplate parses Definition once into an
 * ObdenixTemplateSelectorBlockCollection, which holds blocks of ObdenixTemplateSelectorRule
 * entries. TryExecute returns the name of the first block whose rules all pass; if none passes,
 * "Default" is used instead. That name is then looked up as a resource on an ancestor control and
 * cached per selector instance. The encoded form is "name#rules|name#rules", where rules are
 * "column;operator;value" joined by '~'; Encode and Decode escape the separator characters inside
 * values, and the ToStringRepresentation methods write this same form.
 */
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Cache from template name to the resolved template, shared by every container this
        /// selector serves. An entry is added only when the resource lookup succeeds, and its value
        /// is null when that resource is not a DataTemplate.
        /// </summary>
        private readonly Dictionary<string, DataTemplate> _templateMap = new Dictionary<string, DataTemplate>();
        /// <summary>
        /// Parsed form of Definition. It is built on the first SelectTemplate call that has a
        /// container and is never rebuilt, so Definition must be set before the first selection.
        /// </summary>
        private ObdenixTemplateSelectorBlockCollection _templateBlocks;

        /// <summary>
        /// Encoded rule text read by ObdenixTemplateSelectorBlockCollection.Parse, for example
        /// "Alert#Status;EQ;Error~Level;GT;3|Plain#Level;LE;3".
        /// </summary>
        public string Definition { get; set; }

        /// <summary>
        /// Gets DEBUG purpose property which allows to track what template is currently selected
        /// </summary>
        public string SelectedTemplateName { get; set; }

        /// <summary>
        /// Returns null and clears SelectedTemplateName in several cases: the container is null, no
        /// ancestor is found, the resolved name has no DataTemplate resource, or any step throws.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (container != null)
                {
                    // init template selection blocks on first time template is selected
                    if (_templateBlocks == null)
                    {
                        _templateBlocks = ObdenixTemplateSelectorBlockCollection.Parse(Definition);
                    }

                    // get parent items control to access resources
                    FrameworkElement parent = container.GetParent<ItemsControl>();
                    // The three ancestor lookups are tried in order, and each later one runs only
                    // when the earlier ones found nothing. An ItemsControl ancestor therefore wins
                    // over a ScrollableItemsControl or ContentControl ancestor.
                    if (parent == null)
                    {
                        parent = container.GetParentBasedOn<ScrollableItemsControl>();
                    }

                    if (parent == null)
                    {
                        parent = container.GetParentBasedOn<ContentControl>();
                    }

                    if (parent != null)
                    {
                        // cast item which will be provided to template
                        ObjectElement objectElement = item as ObjectElement;
                        if (objectElement == null)
                        {
                            // When the item is not an ObjectElement, the ancestor's DataContext is
                            // used. If that is not one either, objectElement stays null, the
                            // null-conditional below passes null properties, and TryExecute
                            // returns false.
                            objectElement = parent.DataContext as ObjectElement;
                        }

                        // try to get template name based on template selection blocks
                        string templateName;
                        // The first matching block wins. With the example Definition,
                        // Status="Error" and Level=5 pass both Alert rules and give "Alert".
                        // Level=2 with any other Status fails Alert but passes Level LE 3, giving
                        // "Plain".
                        if (!_templateBlocks.TryExecute(objectElement?.Properties, out templateName))
                        // no template found -> get default template
                        {
                            // Reached when no block matched or there were no properties. The
                            // resource keyed "Default" on the ancestor is used, and if that key is
                            // missing the method returns null.
                            templateName = "Default";
                        }

                        // get template
                        if (templateName != null)
                        {
                            // cast resource to datatemplate
                            DataTemplate template = null;
                            // The cache is keyed by name only. A template resolved under the first
                            // ancestor is returned for later containers, even if their ancestors
                            // define a different resource under the same key.
                            if (_templateMap.ContainsKey(templateName))
                            {
                                template = _templateMap[templateName];
                            }
                            else
                            {
                                if (parent.Resources.TryGetValue(templateName, out object templateResource))
                                {
                                    template = templateResource as DataTemplate;
                                    // The result is stored even when the resource is not a
                                    // DataTemplate. That null entry makes later selections of this
                                    // name return null without consulting resources again.
                                    _templateMap.Add(templateName, template);
                                }
                            }

                            if (template != null)
                            {
                                // Set only on success; every failure path falls through to the
                                // reset below.
                                SelectedTemplateName = templateName;
                                return template;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Common.Logging.Log.Error(exc);
            }

            SelectedTemplateName = null;
            return null;
        }
    }

    /// <summary>
    /// One encoded block: the template to select and the rules that must all pass for it.
    /// </summary>
    [DebuggerDisplay("{TemplateName}, {Rules.Count}")]
    internal class ObdenixTemplateSelectorBlock
    {
        public string TemplateName { get; set; }

        public ObdenixTemplateSelectorRuleCollection Rules { get; set; }

        public ObdenixTemplateSelectorBlock()
        {
            // Starts with an empty rule list. A block with no rules passes in TryExecute for any
            // non-empty property collection.
            Rules = new ObdenixTemplateSelectorRuleCollection();
        }

        public string ToStringRepresentation()
        {
            StringBuilder sb = new StringBuilder();
            // Writes "name#rules", the inverse of the per-block split in
            // ObdenixTemplateSelectorBlockCollection.Parse. A null name or rule list becomes an
            // empty part.
            sb.Append(TemplateName ?? string.Empty).Append("#");
            sb.Append(Rules?.ToStringRepresentation() ?? string.Empty);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Ordered list of blocks. Order matters because TryExecute stops at the first block that
    /// matches.
    /// </summary>
    internal class ObdenixTemplateSelectorBlockCollection : ObservableCollection<ObdenixTemplateSelectorBlock>
    {
        /// <summary>
        /// Returns false with a null name when properties is null or empty, before any rule is
        /// checked, so even a block with no rules cannot match then.
        /// </summary>
        public bool TryExecute(DataElementCollection properties, out string templateName)
        {
            if ((properties?.Count ?? 0) > 0)
            {
                foreach (ObdenixTemplateSelectorBlock templateBlock in this)
                {
                    // Starts true so that a block with zero rules matches. A block whose rule text
                    // was entirely invalid parses to such an empty list and then matches every
                    // non-empty property collection.
                    bool ruleMatches = true;
                    foreach (ObdenixTemplateSelectorRule rule in templateBlock.Rules)
                    {
                        // An element that is null, or of a type other than the three handled
                        // below, fails the rule through the final else.
                        DataElement element = properties[rule.ColumnName];
                        if (element is StringElement)
                        {
                            string actualValue = element.Value as string;
                            string conditionValue = rule.Value;
                            // Text only supports EQ and NE, and the comparison is ordinal and
                            // case-sensitive. Any other operator fails the rule.
                            if (conditionValue != null)
                            {
                                if (!(((rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ) && string.Equals(actualValue, conditionValue)) ||
                                    ((rule.Operator == ObdenixTemplateSelectorRuleOperators.NE) && !string.Equals(actualValue, conditionValue))))
                                {
                                    ruleMatches = false;
                                }
                            }
                            else
                            {
                                // A null condition fails the rule even for NE. Values produced by
                                // Parse are never null, because Decode maps null to an empty
                                // string.
                                ruleMatches = false;
                            }
                        }
                        else if (element is NumberElement)
                        {
                            // This unboxing cast succeeds only when Value holds a boxed double;
                            // any other boxed type throws. When called from SelectTemplate, that
                            // ends in a logged error and a null template.
                            double actualValue = (double)element.Value;
                            double conditionValue;
                            // The invariant culture fixes '.' as the decimal separator whatever
                            // the UI culture is. NumberStyles.Any also accepts group separators
                            // and exponents, so "1,000" parses as 1000.
                            if (double.TryParse(rule.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out conditionValue))
                            {
                                // && binds tighter than ||, so each operator is paired with its
                                // own comparison. EQ and NE compare doubles exactly, so 0.1 + 0.2
                                // does not equal a rule value of 0.3.
                                if (!((rule.Operator == ObdenixTemplateSelectorRuleOperators.LT) && (actualValue < conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.LE) && (actualValue <= conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ) && (actualValue == conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.NE) && (actualValue != conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.GE) && (actualValue >= conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.GT) && (actualValue > conditionValue)))
                                {
                                    ruleMatches = false;
                                }
                            }
                            else
                            {
                                ruleMatches = false;
                            }
                        }
                        else if (element is BooleanElement)
                        {
                            bool actualValue = (bool)element.Value;
                            bool conditionValue;
                            // bool.TryParse accepts "True" or "false" in any letter case, with
                            // surrounding whitespace, but not "1" or "yes". A value that fails to
                            // parse fails the rule.
                            if (bool.TryParse(rule.Value, out conditionValue))
                            {
                                // Only EQ and NE apply to booleans; any ordering operator fails
                                // the rule.
                                if (!((rule.Operator == ObdenixTemplateSelectorRuleOperators.EQ) && (actualValue == conditionValue) ||
                                    (rule.Operator == ObdenixTemplateSelectorRuleOperators.NE) && (actualValue != conditionValue)))
                                {
                                    ruleMatches = false;
                                }
                            }
                            else
                            {
                                ruleMatches = false;
                            }
                        }
                        else
                        {
                            ruleMatches = false;
                        }

                        // Once one rule fails, the remaining rules of this block are skipped and
                        // the outer loop moves to the next block.
                        if (!ruleMatches)
                        {
                            break;
                        }
                    }

                    if (ruleMatches)
                    {
                        templateName = templateBlock.TemplateName;
                        return true;
                    }
                }
            }

            templateName = null;
            return false;
        }

        /// <summary>
        /// Joins the blocks with '|' into the format that Parse reads back.
        /// </summary>
        public string ToStringRepresentation()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ObdenixTemplateSelectorBlock templateBlock in this)
            {
                sb.Append(templateBlock.ToStringRepresentation()).Append("|");
            }

            // TrimEnd removes every trailing '|', including the one appended after the last block.
            return sb.ToString().TrimEnd('|');
        }

        /// <summary>
        /// Returns an empty collection for null or whitespace text. Malformed entries are skipped
        /// one at a time, with a warning or a logged error, instead of failing the whole parse.
        /// </summary>
        public static ObdenixTemplateSelectorBlockCollection Parse(string text)
        {
            ObdenixTemplateSelectorBlockCollection templateBlocks = new ObdenixTemplateSelectorBlockCollection();
            if (text.IsNotNullOrWhiteSpace())
            {
                // RemoveEmptyEntries lets "a#x||b#y" and a trailing '|' through without warnings.
                string[] blocks = text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string blockString in blocks)
                {
                    // Empty entries are removed here too. "Name#" and "#rules" each yield one part
                    // and are rejected as invalid, and "a#b#c" yields three parts and is rejected
                    // as well.
                    string[] blockParts = blockString.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                    if (blockParts.Length != 2)
                    {
                        Common.Logging.Log.Warning($"Template selection block '{blockString}' is not valid.");
                        continue;
                    }

                    try
                    {
                        ObdenixTemplateSelectorBlock templateBlock = new ObdenixTemplateSelectorBlock();
                        // A whitespace-only name or rule part is dropped silently, without the
                        // warning used above.
                        if (blockParts[0].IsNotNullOrWhiteSpace())
                        {
                            templateBlock.TemplateName = blockParts[0];
                        }
                        else
                        {
                            continue;
                        }

                        if (blockParts[1].IsNotNullOrWhiteSpace())
                        {
                            // If none of the nested rules is valid, the block keeps an empty list
                            // and so matches unconditionally in TryExecute.
                            templateBlock.Rules = ObdenixTemplateSelectorRuleCollection.Parse(blockParts[1]);
                        }
                        else
                        {
                            continue;
                        }

                        templateBlocks.Add(templateBlock);
                    }
                    catch (Exception exc)
                    {
                        Common.Logging.Log.Error(exc);
                    }
                }
            }

            return templateBlocks;
        }
    }

    /// <summary>
    /// A single comparison of one named property against a text value.
    /// </summary>
    [DebuggerDisplay("{ColumnName}, {Operator}, {Value}")]
    internal class ObdenixTemplateSelectorRule
    {
        /// <summary>
        /// Property key looked up in the item's DataElementCollection. It is written out without
        /// escaping, so it must not contain '|', '#', '~' or ';' if the text is to round-trip.
        /// </summary>
        public string ColumnName { get; set; }

        public ObdenixTemplateSelectorRuleOperators Operator { get; set; }

        /// <summary>
        /// Decoded comparison text. It is converted to a number or a boolean only during
        /// evaluation, according to the element's type.
        /// </summary>
        public string Value { get; set; }

        public string ToStringRepresentation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ColumnName).Append(";");
            // The enum name written here is what Enum.TryParse reads back in the rule parser.
            sb.Append(Operator.ToString()).Append(";");
            sb.Append(Encode(Value ?? string.Empty));
            return sb.ToString();
        }

        /// <summary>
        /// Replaces each separator character with an escape sequence, so the value survives the
        /// splits on '|', '#', '~' and ';'. For example, "a;b" becomes "a&amp;4*!b".
        /// </summary>
        public static string Encode(string text)
        {
            return (text ?? string.Empty).Replace("|", "&1*!").Replace("#", "&2*!").Replace("~", "&3*!").Replace(";", "&4*!");
        }

        public static string Decode(string text)
        {
            // Reverses Encode; null input yields an empty string.
            return (text ?? string.Empty).Replace("&1*!", "|").Replace("&2*!", "#").Replace("&3*!", "~").Replace("&4*!", ";");
        }
    }

    internal class ObdenixTemplateSelectorRuleCollection : ObservableCollection<ObdenixTemplateSelectorRule>
    {
        /// <summary>
        /// Writes "rule~rule" with no trailing '~', the form Parse splits.
        /// </summary>
        public string ToStringRepresentation()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ObdenixTemplateSelectorRule rule in this)
            {
                sb.Append(rule.ToStringRepresentation()).Append("~");
            }

            return sb.ToString().TrimEnd('~');
        }

        /// <summary>
        /// Unlike the block parser, the ';' split keeps empty entries. An empty value such as
        /// "Note;EQ;" still yields three parts and is accepted.
        /// </summary>
        public static ObdenixTemplateSelectorRuleCollection Parse(string text)
        {
            ObdenixTemplateSelectorRuleCollection rules = new ObdenixTemplateSelectorRuleCollection();
            if (text.IsNotNullOrWhiteSpace())
            {
                string[] ruleData = text.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string ruleString in ruleData)
                {
                    string[] ruleParts = ruleString.Split(new char[] { ';' });
                    if (ruleParts.Length != 3)
                    {
                        Common.Logging.Log.Warning($"Template selection rule '{ruleString}' is not valid.");
                        continue;
                    }

                    try
                    {
                        ObdenixTemplateSelectorRule rule = new ObdenixTemplateSelectorRule();
                        if (ruleParts[0].IsNotNullOrWhiteSpace())
                        {
                            rule.ColumnName = ruleParts[0];
                        }
                        else
                        {
                            continue;
                        }

                        ObdenixTemplateSelectorRuleOperators ruleOperator;
                        // The generic Enum.TryParse is case-sensitive, so "EQ" is accepted and
                        // "eq" is rejected. A rejected operator drops the rule silently.
                        if (Enum.TryParse<ObdenixTemplateSelectorRuleOperators>(ruleParts[1], out ruleOperator))
                        {
                            rule.Operator = ruleOperator;
                        }
                        else
                        {
                            continue;
                        }

                        // Only the value is decoded; the column name and operator are used as
                        // written.
                        rule.Value = ObdenixTemplateSelectorRule.Decode(ruleParts[2]);
                        rules.Add(rule);

                    }
                    catch (Exception exc)
                    {
                        Common.Logging.Log.Error(exc);
                    }
                }
            }

            return rules;
        }
    }
}
