/*
 * Groups the rules of one signal, gives filtered views by data type, and converts the list to and
 * from a '~'-separated string of rule texts. Parse splits each rule on ';' into exactly four
 * fields, maps the one-letter data type, and reads operator and signal type by enum name. A rule
 * that doesn't fit is skipped, and the other rules are still loaded.
 */
using Obdenix.Common.Logging;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Obdenix.Runtime.Controls;

public class ObdenixSignalRuleCollection : ObservableCollection<ObdenixSignalRule>
{
    #region properties

    /// <summary>
    /// These views are lazy LINQ queries evaluated on each enumeration, so they reflect rules added
    /// or removed later.
    /// </summary>
    public IEnumerable<ObdenixSignalRule> ForNumbers => this.Where(r => r.DataType == ObdenixSignalDataTypes.Number);
    public IEnumerable<ObdenixSignalRule> ForStrings => this.Where(r => r.DataType == ObdenixSignalDataTypes.String);
    public IEnumerable<ObdenixSignalRule> ForBooleans => this.Where(r => r.DataType == ObdenixSignalDataTypes.Boolean);

    #endregion

    #region class serialization

    public string ToStringRepresentation()
    {
        StringBuilder sb = new StringBuilder();
        foreach (ObdenixSignalRule r in this)
        {
            sb.Append(r.ToStringRepresentation()).Append("~");
        }

        // Removes the trailing '~', and an empty collection yields "".
        return sb.ToString().TrimEnd('~');
    }

    public static ObdenixSignalRuleCollection Parse(string text)
    {
        var rules = new ObdenixSignalRuleCollection();
        // Text that fails this check gives back an empty collection.
        if (text.IsNotNullOrWhiteSpace())
        {
            var rs = text.Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var rp in rs)
            {
                // Empty fields are kept, so an encoded value that is empty still makes four parts.
                var rps = rp.Split(new[] { ';' }, StringSplitOptions.None);
                // "N;EQ;x;On" has four fields. "N;EQ;On" has three, so it is logged and skipped.
                if (rps.Length != 4)
                {
                    Log.Warning($"Signal rule '{rp}' is not valid.");
                    continue;
                }

                try
                {
                    var rule = new ObdenixSignalRule();
                    // The letters compare without case, so "n" also means Number. Any other letter
                    // skips the rule without a warning.
                    if (rps[0].Equals("S", StringComparison.OrdinalIgnoreCase))
                    {
                        rule.DataType = ObdenixSignalDataTypes.String;
                    }
                    else if (rps[0].Equals("N", StringComparison.OrdinalIgnoreCase))
                    {
                        rule.DataType = ObdenixSignalDataTypes.Number;
                    }
                    else if (rps[0].Equals("B", StringComparison.OrdinalIgnoreCase))
                    {
                        rule.DataType = ObdenixSignalDataTypes.Boolean;
                    }
                    else
                    {
                        continue;
                    }

                    // Enum.TryParse here is case-sensitive and also accepts numeric text such as
                    // "0". A failure skips the rule without logging.
                    if (!Enum.TryParse(rps[1], out ObdenixSignalOperator ope))
                    {
                        continue;
                    }

                    rule.Operator = ope;
                    // Decode is the inverse of the Encode call in
                    // ObdenixSignalRule.ToStringRepresentation. If it throws, the catch below
                    // logs the error and drops only this rule.
                    rule.Value = ObdenixSignalBlock.Decode(rps[2]);
                    if (!Enum.TryParse(rps[3], out ObdenixSignalTypes t))
                    {
                        continue;
                    }

                    rule.Type = t;
                    // A rule is added only after all four fields have parsed.
                    rules.Add(rule);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        return rules;
    }

    #endregion
}
