/*
 * Holds the actions of one rule block as an observable list and converts them to and from
 * semicolon-separated text. Each action is written as a property name and an encoded value joined
 * by '='. Parse is the reader the block collection's parser calls, and ToStringRepresentation is
 * its writer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
public class ObdenixRuleChangerDataActionCollection : ObservableCollection<ObdenixRuleChangerDataAction>
    {
    /// <summary>
    /// Returns the first action whose PropertyName equals the key by ordinal, case-sensitive
    /// comparison, or null when none does; with duplicates the earliest one wins.
    /// </summary>
    public ObdenixRuleChangerDataAction this[string propertyName]
        {
        get
            {
            return this.FirstOrDefault(action => action.PropertyName.Equals(propertyName));
            }
        }

    public string ToStringRepresentation()
        {
        var result = new StringBuilder();

        foreach(var action in this)
            {
            result.Append(action.ToStringRepresentation()).Append(";");
            }

        // Trimming drops the separator added after the last action, so two actions give "a;b" and
        // an empty list gives an empty string.
        return result.ToString().TrimEnd(';');
        }

    public static ObdenixRuleChangerDataActionCollection Parse(string text)
        {
        var result = new ObdenixRuleChangerDataActionCollection();

        if(text.IsNotNullOrWhiteSpace())
            {
            var actions = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach(var action in actions)
                {
                var actionParts = action.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                // A piece that does not split into exactly two non-empty parts, such as "Name=" or
                // "a=b=c", is logged and skipped.
                if(actionParts.Length != 2)
                    {
                    LogHelper.Warning("Rule changer action '" + action + "' is not valid.");
                    continue;
                    }

                try
                    {
                    var actionData = new ObdenixRuleChangerDataAction
                        {
                        PropertyName = actionParts[0],
                        Value = ObdenixRuleChangerData.Decode(actionParts[1])
                        };
                    result.Add(actionData);
                    }
                catch(Exception exception)
                    {
                    LogHelper.Error(exception);
                    continue;
                    }
                }
            }

        return result;
        }
    }
}
