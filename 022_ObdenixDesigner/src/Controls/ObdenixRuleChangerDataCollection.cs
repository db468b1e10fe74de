/*
 * Holds the rules of one block and reads them from semicolon-separated text, each rule written as
 * an operator name and an encoded value joined by '='; ToStringRepresentation writes them back
 * through each rule's own writer.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
    {
    public class ObdenixRuleChangerDataCollection : ObservableCollection<ObdenixRuleChangerData>
        {
        public string ToStringRepresentation()
            {
            var result = new StringBuilder();

            foreach(var data in this)
                {
                result.Append(data.ToStringRepresentation()).Append(";");
                }

            // An empty list gives an empty string, which leaves the enclosing block with too few
            // '#' parts for the block collection's Parse.
            return result.ToString().TrimEnd(';');
            }

        public static ObdenixRuleChangerDataCollection Parse(string text)
            {
            var result = new ObdenixRuleChangerDataCollection();

            if(text.IsNotNullOrWhiteSpace())
                {
                var items = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach(var item in items)
                    {
                    var itemParts = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if(itemParts.Length != 2)
                        {
                        LogHelper.Warning("Rule changer data '" + item + "' is not valid.");
                        continue;
                        }

                    try
                        {
                        var data = new ObdenixRuleChangerData();
                        // The operator name must match an enum member name exactly, case included,
                        // because the case-insensitive overload is not used; an unknown name skips
                        // the rule without a log entry. Enum.TryParse also accepts a numeric
                        // string such as "0".
                        if (!Enum.TryParse(itemParts[0], out ObdenixRuleChangerDataOperators op))
                            {
                            continue;
                            }
                        data.Operator = op;
                        // Decode runs after the operator is checked, so a decode exception is
                        // logged and drops only this rule.
                        data.Value = ObdenixRuleChangerData.Decode(itemParts[1]);
                        result.Add(data);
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
