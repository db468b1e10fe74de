/*
 * Holds an ordered list of rule blocks plus a set of default actions, tests a value against the
 * blocks, and reads and writes the whole set as one string. The text form is blocks joined by '|',
 * each block being name#rules#actions, optionally followed by '~' and the default actions. Parse
 * splits this text and hands each section to the rule and action collections' own Parse methods,
 * and ToStringRepresentation rebuilds it from each block's writer. TryExecute walks the blocks in
 * list order and hands back the actions of the first block whose rules all hold for the given
 * value.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
    {
    public class ObdenixRuleChangerDataBlockCollection : ObservableCollection<ObdenixRuleChangerDataBlock>
        {
        /// <summary>
        /// Written after '~' only when non-empty; TryExecute never returns these, and when it
        /// returns false its out value is null.
        /// </summary>
        public ObdenixRuleChangerDataActionCollection DefaultActions { get; set; }

        public ObdenixRuleChangerDataBlockCollection()
            {
            DefaultActions = new ObdenixRuleChangerDataActionCollection();
            }

        /// <summary>
        /// Rules in a block are combined with AND and blocks with OR: the first block in list order
        /// whose every rule passes wins, and its Actions are returned. A block with no rules passes
        /// for any value, including null. How a rule is tested depends on the runtime type of
        /// value: string, double or bool. For example, with value 5.0 a block with rules GE=3 and
        /// LT=10 matches, while GE=3 and LT=4 fails at the second rule.
        /// </summary>
        public bool TryExecute(object value, out ObdenixRuleChangerDataActionCollection actions)
            {
            foreach(var dataBlock in this)
                {
                bool shouldExecuteActions = true;

                foreach(var rule in dataBlock.Rules)
                    {
                    //Evaluate rules for strings.
                    if (value is string stringValue)
                        {

                            if (stringValue != null)
                            {
                                var compareValueString = rule.Value;
                                if (compareValueString != null)
                                {
                                    // EQ and NE on strings compare text exactly and
                                    // case-sensitively, so "5" is not equal to "5.0" even though
                                    // the numeric operators would treat them alike.
                                    if (rule.Operator == ObdenixRuleChangerDataOperators.EQ)
                                    {
                                        if (!value.Equals(compareValueString))
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                    else if (rule.Operator == ObdenixRuleChangerDataOperators.NE)
                                    {
                                        if (value.Equals(compareValueString))
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                    else if (rule.Operator == ObdenixRuleChangerDataOperators.StartWith)
                                    {
                                        // The three text operators use ordinal comparison, so
                                        // neither case nor culture is folded: "ABC" starts with
                                        // "AB" but not with "ab".
                                        if (!stringValue.StartsWith(compareValueString, StringComparison.Ordinal))
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                    else if (rule.Operator == ObdenixRuleChangerDataOperators.EndsWith)
                                    {
                                        if (!stringValue.EndsWith(compareValueString, StringComparison.Ordinal))
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                    else if (rule.Operator == ObdenixRuleChangerDataOperators.Contains)
                                    {
                                        if (stringValue.IndexOf(compareValueString.ToString(), StringComparison.Ordinal) < 0)
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                    else
                                    {
                                        // Any other operator is treated as numeric: both sides
                                        // must parse as invariant-culture doubles, with
                                        // NumberStyles.Any allowing forms such as "1,000" or " 3.5
                                        // ", and if either side fails to parse, the rule fails.
                                        // For example, "12" against GT=9.5 gives 12 > 9.5 and
                                        // passes.
                                        if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueNumber) && double.TryParse(compareValueString, NumberStyles.Any, CultureInfo.InvariantCulture, out var compareNumber))
                                        {
                                            // Only LT, LE, GE and GT can pass here; any other
                                            // operator matches none of the terms and fails the
                                            // rule.
                                            if (!((rule.Operator == ObdenixRuleChangerDataOperators.LT && valueNumber < compareNumber) ||
                                                  (rule.Operator == ObdenixRuleChangerDataOperators.LE && valueNumber <= compareNumber) ||
                                                  (rule.Operator == ObdenixRuleChangerDataOperators.GE && valueNumber >= compareNumber) ||
                                                  (rule.Operator == ObdenixRuleChangerDataOperators.GT && valueNumber > compareNumber)))
                                            {
                                                shouldExecuteActions = false;
                                            }
                                        }
                                        else
                                        {
                                            shouldExecuteActions = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // A rule with a null Value cannot be compared with a string
                                    // and fails.
                                    shouldExecuteActions = false;
                                }
                            }
                        }
                    //Evaluate rules for double.
                    else if (value is double)
                        {
                        double valueDouble = (double)value;

                        // The rule value is parsed with the same invariant settings as the string
                        // branch. A text operator such as Contains matches none of the terms and
                        // fails. EQ uses exact equality, so a computed 0.30000000000000004 does
                        // not equal a rule value of 0.3.
                        if (double.TryParse(rule.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double compare))
                            {
                            if (!((rule.Operator == ObdenixRuleChangerDataOperators.LT && valueDouble < compare) ||
                                  (rule.Operator == ObdenixRuleChangerDataOperators.LE && valueDouble <= compare) ||
                                  (rule.Operator == ObdenixRuleChangerDataOperators.EQ && valueDouble == compare) ||
                                  (rule.Operator == ObdenixRuleChangerDataOperators.NE && valueDouble != compare) ||
                                  (rule.Operator == ObdenixRuleChangerDataOperators.GE && valueDouble >= compare) ||
                                  (rule.Operator == ObdenixRuleChangerDataOperators.GT && valueDouble > compare)))
                                {
                                shouldExecuteActions = false;
                                }
                            }
                            else
                            {
                            shouldExecuteActions = false;
                            }
                        }
                    //Evaluate rules for bool.
                    else if (value is bool)
                        {
                        bool valueBool = (bool)value;

                        // bool.TryParse accepts "True" or "False" in any letter case with
                        // surrounding whitespace; any other text fails the rule.
                        if (bool.TryParse(rule.Value, out bool compare))
                            {
                            if ((rule.Operator == ObdenixRuleChangerDataOperators.EQ && valueBool != compare) ||
                                (rule.Operator == ObdenixRuleChangerDataOperators.NE && valueBool == compare))
                                {
                                shouldExecuteActions = false;
                                }
                            }
                        else
                            {
                            shouldExecuteActions = false;
                            }
                        }
                    else
                        {
                        // Covers null and every type other than string, double and bool, including
                        // a boxed int or float, so such values only match blocks with no rules.
                        shouldExecuteActions = false;
                        }

                    // Stops testing this block at its first failing rule, since later rules cannot
                    // make it pass again.
                    if (!shouldExecuteActions)
                        {
                        break;
                        }
                    }

                if (shouldExecuteActions)
                    {
                    // Hands out the block's own collection rather than a copy, so changes made
                    // through it show up in the block.
                    actions = dataBlock.Actions;
                    return true;
                    }
                }

            // No block matched, so the caller gets null and must turn to DefaultActions itself if
            // it wants them.
            actions = null;
            return false;
            }

        /// <summary>
        /// Writes the blocks joined by '|' and, when DefaultActions has entries, appends '~' and
        /// those actions, as in "A#rules#acts|B#rules#acts~defaults". With no blocks but some
        /// defaults the text starts with '~', which Parse reads back as defaults only.
        /// </summary>
        public string ToStringRepresentation()
            {
            var result = new StringBuilder();

            foreach(var dataBlock in this)
                {
                result.Append(dataBlock.ToStringRepresentation()).Append("|");
                }

            if(DefaultActions != null && DefaultActions.Count > 0)
                {
                // Rebuilding the builder drops the trailing '|' before '~' is added, so that
                // separator never sits next to the default section.
                result = new StringBuilder(result.ToString().TrimEnd('|'));
                result.Append("~");
                result.Append(DefaultActions.ToStringRepresentation());
                return result.ToString();
                }

            return result.ToString().TrimEnd('|');
            }

        /// <summary>
        /// Reads the format written by ToStringRepresentation. Malformed blocks are logged or
        /// dropped one by one and never fail the whole parse, so the result can hold fewer blocks
        /// than the text. Input that fails the IsNotNullOrWhiteSpace check gives an empty
        /// collection with the constructor's empty DefaultActions.
        /// </summary>
        public static ObdenixRuleChangerDataBlockCollection Parse(string text)
            {
            var result = new ObdenixRuleChangerDataBlockCollection();

            if(text.IsNotNullOrWhiteSpace())
                {
                // Empty pieces are kept, so text that begins with '~' has no blocks in parts[0]
                // and the defaults in parts[1].
                var parts = text.Split(new[] { '~' }, StringSplitOptions.None);

                if(parts.Length >= 1)
                    {
                    // Empty pieces from "||" or a trailing '|' are dropped before each block is
                    // examined.
                    var ruleChangerDataBlocks = parts[0].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach(var ruleChangerDataBlock in ruleChangerDataBlocks)
                        {
                        // Empty pieces are removed here too, so a block written with empty rules
                        // or actions, such as "Name##acts" or "Name#rules#", yields two parts and
                        // is rejected by the count check below; a '#' inside a name also breaks
                        // the count.
                        var dataBlockParts = ruleChangerDataBlock.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                        if(dataBlockParts.Length != 3)
                            {
                            LogHelper.Warning("Rule changer data block '" + ruleChangerDataBlock + "' is not valid.");
                            continue;
                            }

                        try
                            {
                            var dataBlock = new ObdenixRuleChangerDataBlock();
                            // A section of only whitespace skips the block without the warning
                            // that a wrong part count logs.
                            if(dataBlockParts[0].IsNotNullOrWhiteSpace())
                                {
                                dataBlock.RuleSetName = dataBlockParts[0];
                                }
                            else
                                {
                                continue;
                                }

                            if(dataBlockParts[1].IsNotNullOrWhiteSpace())
                                {
                                // The rule parser may drop bad rules on its own; a block whose
                                // rules all fail to parse is still added with an empty list and so
                                // matches any value in TryExecute.
                                dataBlock.Rules = ObdenixRuleChangerDataCollection.Parse(dataBlockParts[1]);
                                }
                            else
                                {
                                continue;
                                }

                            if(dataBlockParts[2].IsNotNullOrWhiteSpace())
                                {
                                dataBlock.Actions = ObdenixRuleChangerDataActionCollection.Parse(dataBlockParts[2]);
                                }
                            else
                                {
                                continue;
                                }

                            result.Add(dataBlock);
                            }
                        catch(Exception exception)
                            {
                            LogHelper.Error(exception);
                            continue;
                            }
                        }
                    }

                // Only parts[1] is read, so text after a second '~' is ignored. A failure here
                // leaves the constructor's empty DefaultActions in place and keeps the blocks
                // already parsed.
                if(parts.Length > 1 && parts[1].IsNotNullOrWhiteSpace())
                    {
                    try
                        {
                        result.DefaultActions = ObdenixRuleChangerDataActionCollection.Parse(parts[1]);
                        }
                    catch(Exception exception)
                        {
                        LogHelper.Error(exception);
                        }
                    }
                }

            return result;
            }

        /// <summary>
        /// Joins an already written block string and the default actions with '~' without checking
        /// either. A null defaultActions throws, and an empty one leaves a trailing '~', which
        /// Parse reads as no defaults.
        /// </summary>
        public static string CreateStringRepresentationWithDefaultActions(string ruleChangerDataString, ObdenixRuleChangerDataActionCollection defaultActions)
            {
            return ruleChangerDataString + "~" + defaultActions.ToStringRepresentation();
            }
        }
    }
