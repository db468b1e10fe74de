/*
 * Serializes and evaluates rule sets that map an input value to a list of property actions. The
 * text format nests four separators: blocks are joined by '|', each block is 'name#rules#actions',
 * rules and actions are ';'-separated 'key=value' pairs, and default actions follow a single '~'.
 * Rule and action values pass through Encode so these separators may appear inside them. Each
 * Parse method reverses ToStringRepresentation at its own level, logging and skipping malformed
 * pieces instead of throwing. TryExecute walks the blocks in order and returns the actions of the
 * first block whose rules all match a value.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// One rule of a block: a comparison operator and the criterion text it compares against.
/// </summary>
[DebuggerDisplay("{Operator}, {Value}")]
public class ObdenixRuleChangerData
{
    public ObdenixRuleChangerDataOperators Operator { get; set; }
    public string? Value {  get; set; }

    /// <summary>
    /// Produces 'Operator=EncodedValue', for example GT with Value "5" gives "GT=5". A null or
    /// empty Value gives "GT=", which the rule collection's Parse rejects with a warning because
    /// the empty part is removed.
    /// </summary>
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        sb.Append(this.Operator.ToString()).Append("=");
        sb.Append(Encode(this.Value ?? string.Empty));

        return sb.ToString();
    }

    /// <summary>
    /// Replaces each of the five separator characters with its escape sequence, so "a;b" becomes
    /// "a&amp;4*!b". A null input yields an empty string.
    /// </summary>
    public static string Encode(string text)
    {
        return (text ?? string.Empty)
            .Replace("|","&1*!")
            .Replace(";", "&4*!")
            .Replace("=", "&5*!")
            .Replace("#", "&2*!")
            .Replace("~", "&3*!");
    }
    /// <summary>
    /// Maps each escape sequence written by Encode back to its character, so Decode(Encode(s))
    /// gives back s for text built from the separators.
    /// </summary>
    public static string Decode(string text)
    {
        return (text ?? string.Empty)
            .Replace("&1*!", "|")
            .Replace("&4*!", ";")
            .Replace("&5*!", "=")
            .Replace("&2*!", "#")
            .Replace("&3*!", "~");
    }
}

/// <summary>
/// One action of a block: a property name and the value to give it when the block matches.
/// </summary>
[DebuggerDisplay("{PropertyName}, {Value}")]
public class ObdenixRuleChangerDataAction
{
    public string? PropertyName {  get; set; }
    public string? Value { get; set; }

    /// <summary>
    /// Only the value is encoded; the property name is written as is, so it must not contain '=',
    /// ';', '#', '|' or '~' if Parse is to read it back.
    /// </summary>
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        sb.Append(this.PropertyName).Append("=");
        sb.Append(ObdenixRuleChangerData.Encode(this.Value ?? string.Empty));

        return sb.ToString();
    }
}

/// <summary>
/// Ordered list of actions that serializes as ';'-separated 'name=value' pairs.
/// </summary>
public class ObdenixRuleChangerDataActionCollection : ObservableCollection<ObdenixRuleChangerDataAction>
{
    /// <summary>
    /// Returns the first action whose PropertyName equals the given name by case-sensitive
    /// comparison, or null when there is none.
    /// </summary>
    public ObdenixRuleChangerDataAction? this[string propertyName] => this.FirstOrDefault(action => action.PropertyName.Equals(propertyName));

    /// <summary>
    /// Joins every action with ';' and trims the trailing separator; an empty collection gives an
    /// empty string.
    /// </summary>
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var dataAction in this)
        {
            sb.Append(dataAction.ToStringRepresentation()).Append(";");
        }

        return sb.ToString().TrimEnd(';');
    }
    /// <summary>
    /// Builds a collection from ';'-separated pairs. Null or whitespace text gives an empty
    /// collection.
    /// </summary>
    public static ObdenixRuleChangerDataActionCollection Parse(string text)
    {
        var list = new ObdenixRuleChangerDataActionCollection();
        if (text.IsNotNullOrWhiteSpace())
        {
            foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Empty entries are dropped, so a pair with an empty name or value yields one part
                // and is rejected. A raw '=' in the name yields three parts and is rejected as
                // well.
                var actionParts = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (actionParts.Length != 2)
                {
                    Log.Warning("Rule changer action '" + pair + "' is not valid.");
                    continue;
                }

                try
                {
                    ObdenixRuleChangerDataAction dataAction = new ObdenixRuleChangerDataAction()
                    {
                        PropertyName = actionParts[0],
                        Value = ObdenixRuleChangerData.Decode(actionParts[1])
                    };

                    list.Add(dataAction);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        return list;
    }
}

/// <summary>
/// One rule set: a name, the rules that must all match, and the actions applied when they do.
/// </summary>
[DebuggerDisplay("{RuleSetName}, {Rules.Count}")]
public class ObdenixRuleChangerDataBlock
{
    public string? RuleSetName { get; set; }
    public ObdenixRuleChangerDataCollection? Rules { get; set; }
    public ObdenixRuleChangerDataActionCollection? Actions { get; set; }

    /// <summary>
    /// Starts with a placeholder name and empty collections so that a new block serializes and
    /// evaluates without null checks.
    /// </summary>
    public ObdenixRuleChangerDataBlock() 
    {
        this.RuleSetName = "RuleSet";
        this.Rules = new ObdenixRuleChangerDataCollection();
        this.Actions = new ObdenixRuleChangerDataActionCollection();
    }

    /// <summary>
    /// Writes 'Name#rules#actions', for example "Set#EQ=a;GT=1#Color=red".
    /// </summary>
    public string ToStringRepresentation()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(this.RuleSetName ?? string.Empty).Append("#");
        sb.Append(this.Rules?.ToStringRepresentation() ?? string.Empty).Append("#");
        sb.Append(this.Actions?.ToStringRepresentation() ?? string.Empty);

        return sb.ToString();
    }
}

/// <summary>
/// All rule blocks plus the default actions, serialized as one string.
/// </summary>
public class ObdenixRuleChangerDataBlockCollection : ObservableCollection<ObdenixRuleChangerDataBlock>
{
    /// <summary>
    /// TryExecute never consults these; callers use them when no block matches.
    /// </summary>
    public ObdenixRuleChangerDataActionCollection DefaultActions {  get; set; }

    public ObdenixRuleChangerDataBlockCollection()
    {
        this.DefaultActions = new ObdenixRuleChangerDataActionCollection();
    }

    /// <summary>
    /// Checks each block in order, and within a block each rule in order. A block matches only if
    /// every rule keeps found true, and the first matching block's actions are returned. A block
    /// with no rules matches any value.
    /// </summary>
    public bool TryExecute(object value, out ObdenixRuleChangerDataActionCollection? actions)
    {
        foreach (var ruleBlock in this)
        {
            bool found = true;
            foreach (var rule in ruleBlock.Rules)
            {
                // String values compare only against a non-null criterion. A string value with a
                // null criterion falls through to the last else and fails.
                if (value is string text && rule.Value is string criteria)
                {
                    if (rule.Operator == ObdenixRuleChangerDataOperators.EQ)
                    { 
                        // object.Equals on two strings is an ordinal, case-sensitive comparison,
                        // so "abc" does not equal "ABC".
                        if (!value.Equals(criteria))
                        {
                            found = false;
                        }                        
                    }
                    else if (rule.Operator == ObdenixRuleChangerDataOperators.NE)
                    { 
                        if (value.Equals(criteria))
                        {
                            found = false;
                        }
                    }
                    else if (rule.Operator == ObdenixRuleChangerDataOperators.StartWith)
                    { 
                        if (!text.StartsWith(criteria, StringComparison.Ordinal))
                        {
                            found = false;
                        }
                    }
                    else if (rule.Operator == ObdenixRuleChangerDataOperators.EndsWith)
                    { 
                        if (!text.EndsWith(criteria, StringComparison.Ordinal))
                        {
                            found = false;
                        }
                    }
                    else if (rule.Operator == ObdenixRuleChangerDataOperators.Contains)
                    {
                        if (text.IndexOf(criteria.ToString(), StringComparison.Ordinal) < 0)
                        {
                            found = false;
                        }
                    }
                    else if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double number)
                             && double.TryParse(criteria, NumberStyles.Any, CultureInfo.InvariantCulture, out double criteriaNumber))
                    {
                        if ((rule.Operator == ObdenixRuleChangerDataOperators.LT && !(number < criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.LE && !(number <= criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.GE && !(number >= criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.GT && !(number > criteriaNumber)))
                        {
                            found = false;
                        }
                    }
                    else
                    {
                        // A non-numeric string under an ordering operator never matches.
                        found = false;
                    }
                }
                else if (value is double number)
                {
                    if (double.TryParse(rule.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double criteriaNumber))
                    {
                        if ((rule.Operator == ObdenixRuleChangerDataOperators.LT && !(number < criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.LE && !(number <= criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.EQ && number != criteriaNumber)
                            || (rule.Operator == ObdenixRuleChangerDataOperators.NE && number == criteriaNumber)
                            || (rule.Operator == ObdenixRuleChangerDataOperators.GE && !(number >= criteriaNumber))
                            || (rule.Operator == ObdenixRuleChangerDataOperators.GT && !(number > criteriaNumber)))
                        {
                            found = false;
                        }
                    }
                    else
                    {
                        found = false;
                    }
                }
                else if (value is bool boolValue)
                {
                    if (bool.TryParse(rule.Value, out bool criteriaFlag))
                    {
                        if ((rule.Operator == ObdenixRuleChangerDataOperators.EQ && boolValue != criteriaFlag)
                        || (rule.Operator == ObdenixRuleChangerDataOperators.NE && boolValue == criteriaFlag))
                        { 
                            found = false;
                        }
                    }
                    else
                    {
                        found = false;
                    }
                }
                else
                {
                    found = false;
                }

                // Stops at the first failing rule, since one failure decides the block.
                if (!found) break;
            }

            if (found)
            {
                actions = ruleBlock.Actions;
                return true;
            }
        }

        actions = null;
        return false;
    }

    /// <summary>
    /// Joins all blocks with '|' and appends '~' plus the default actions only when there are any.
    /// For example, "A#EQ=x#P=1|B#GT=5#P=2~P=0".
    /// </summary>
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var dataBlock in this)
        {
            sb.Append(dataBlock.ToStringRepresentation()).Append("|");
        }

        if (this.DefaultActions != null && this.DefaultActions.Count > 0)
        {
            // The trailing '|' is removed before '~' so Parse does not see an empty block at the
            // end of the first part.
            sb = new StringBuilder(sb.ToString().TrimEnd('|'));
            sb.Append("~");
            sb.Append(this.DefaultActions.ToStringRepresentation());
            return sb.ToString();
        }
        return sb.ToString().TrimEnd('|');
    }

    /// <summary>
    /// Reads the block list and the default actions from text written by ToStringRepresentation.
    /// Null or whitespace text gives an empty collection.
    /// </summary>
    public static ObdenixRuleChangerDataBlockCollection Parse(string text)
    {
        var list = new ObdenixRuleChangerDataBlockCollection();
        if (text.IsNotNullOrWhiteSpace())
        {
            // Only the first two '~' parts are used; anything after a second '~' is ignored. Empty
            // parts are kept, so text that begins with '~' holds only default actions.
            var parts = text.Split(new[] { '~' }, StringSplitOptions.None);
            if (parts.Length > 0)
            { 
                foreach (var pair in parts[0].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Empty pieces are removed, so a block missing its name, rules or actions has
                    // fewer than three parts and is skipped with a warning.
                    var blockParts = pair.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                    if (blockParts.Length != 3)
                    {
                        Log.Warning("Rule changer data block '" + pair + "' is not valid.");
                        continue;
                    }

                    try
                    {
                        ObdenixRuleChangerDataBlock block = new ObdenixRuleChangerDataBlock();

                        // Whitespace-only parts are skipped silently. A rules part that parses to
                        // no rules still adds the block, and that block then matches every value.
                        if (blockParts[0].IsNotNullOrWhiteSpace())
                            block.RuleSetName = blockParts[0];
                        else
                            continue;

                        if (blockParts[1].IsNotNullOrWhiteSpace())
                            block.Rules = ObdenixRuleChangerDataCollection.Parse(blockParts[1]);
                        else
                            continue;

                        if (blockParts[2].IsNotNullOrWhiteSpace())
                            block.Actions = ObdenixRuleChangerDataActionCollection.Parse(blockParts[2]);
                        else
                            continue;

                        list.Add(block);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }

            // Only the text between the first and any second '~' is read as default actions.
            if (parts.Length > 1)
            {
                try
                {
                    list.DefaultActions = ObdenixRuleChangerDataActionCollection.Parse(parts[1]);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Appends '~' and the actions even when there are none, giving a trailing "~". The input
    /// should hold no '~' of its own, or the defaults land after a second '~' and Parse ignores
    /// them.
    /// </summary>
    public static string CreateStringRepresentationWithDefaultActions(string ruleChangerDataString, ObdenixRuleChangerDataActionCollection defaultActions)
    {
        return ruleChangerDataString + "~" + defaultActions.ToStringRepresentation();
    }
}

/// <summary>
/// Rules of one block, serialized as ';'-separated 'Operator=value' pairs.
/// </summary>
public class ObdenixRuleChangerDataCollection : ObservableCollection<ObdenixRuleChangerData>
{
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var data in this)
        {
            sb.Append(data.ToStringRepresentation()).Append(";");
        }

        return sb.ToString().TrimEnd(';');
    }

    public static ObdenixRuleChangerDataCollection Parse(string text)
    {
        var list = new ObdenixRuleChangerDataCollection();
        if (text.IsNotNullOrWhiteSpace())
        {
            foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Same two-part rule as for actions: an empty value or a raw '=' in the text makes
                // the rule invalid.
                var partParts = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (partParts.Length != 2)
                {
                    Log.Warning("Rule changer data '" + pair + "' is not valid.");
                    continue;
                }

                try
                {
                    ObdenixRuleChangerData data = new ObdenixRuleChangerData();
                    // Operator names are matched case-sensitively. An unknown name drops the rule
                    // without a warning.
                    if (Enum.TryParse(partParts[0], out ObdenixRuleChangerDataOperators op))
                        data.Operator = op;
                    else
                        continue;

                    data.Value = ObdenixRuleChangerData.Decode(partParts[1]);
                    list.Add(data);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        return list;
    }
}

public static class ObdenixRuleChangerDataOperatorsExtensions
{
    /// <summary>
    /// True only for StartWith, EndsWith and Contains, the operators that test text by substring.
    /// </summary>
    public static bool IsStringComparison(this ObdenixRuleChangerDataOperators operatorType)
    {
        switch (operatorType)
        {
            case ObdenixRuleChangerDataOperators.StartWith:
            case ObdenixRuleChangerDataOperators.EndsWith:
            case ObdenixRuleChangerDataOperators.Contains:
                return true;
            default:
                return false;
        }
    }
}
