/*
 * Turns a column name, a filter operator and a comparison value into text: either a filter
 * fragment keyed by short property names or a comparison expression over item fields.
 * GetCompareScriptString first normalizes the value, handling booleans, raw ~{ }~ expressions and
 * {…} references. It then decides whether the value needs quotes and writes one operator-specific
 * form.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Helpers
{
    public class StepConditionalControlHelper
    {
        /// <summary>
        /// Builds a key/value fragment without enclosing braces; the operator appears as its
        /// integer enum value, and the column and compare value are placed as they stand between
        /// double quotes.
        /// </summary>
        public static string GetConvertedDataFilterCondition(string columnName, FilterChangerOperators filterOperator, string compareValue)
        {
            return @"""ab"":[{""o"":" + ((int)filterOperator).ToString() + @",""l"":{""ri"":-1,""rv"":""" + columnName + @""",""is"":false},""lt"":0,""r"":{""ri"":-1,""rv"":""" + compareValue + @""",""is"":false}}],""ob"":[]";
        }

        public static string GetCompareScriptString(string columnName, DataElementInfoTypes? valueType, FilterChangerOperators filterOperator, string compareValue, string currentDataFlowName)
        {
            string result = string.Empty;

            // An empty column name yields an empty result, and a missing compare value becomes an
            // empty string so the checks below can run.
            if (StringExtensions.IsNullOrEmpty(columnName)) return result;
            if (StringExtensions.IsNullOrEmpty(compareValue)) compareValue = "";

            // bool.TryParse ignores case, so True or TRUE become true; other values pass through
            // unchanged.
            if (bool.TryParse(compareValue, out bool boolResult))
            {
                compareValue = boolResult.ToString().ToLower();
            }

            bool omitQuotes = false;
            // A missing type counts as String, so plain values get quoted.
            if (!valueType.HasValue)
            {
                valueType = DataElementInfoTypes.String;
            }

            // A value wrapped as ~{...}~ is a raw expression; both two-character markers are cut
            // off, so ~{x + 1}~ becomes x + 1, which is inserted without quotes.
            if (compareValue.StartsWith("~{") && compareValue.EndsWith("}~"))
            {
                compareValue = compareValue.Substring(2, compareValue.Length - 2 - 2);
                omitQuotes = true;
            }

            // A value in single braces is a reference and also goes unquoted. If it starts with
            // the current flow's name and a bracket, in any case, it is parsed as a binding with
            // [index] pinned to [0] and read from item. Any other, such as {Customer}, becomes
            // data.Customer.
            if (compareValue.StartsWith("{") && compareValue.EndsWith("}"))
            {
                omitQuotes = true;

                if (compareValue.StartsWith("{" + currentDataFlowName + "[", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    var binding = DesignerBinding.Parse(compareValue.Replace("[index]", "[0]"), true);
                    compareValue = "item." + binding.Path;

                }
                else
                {
                    compareValue = "data." + compareValue.Substring(1, compareValue.Length - 2);
                }
            }

            // Comparison cases quote the value in single quotes only for String types that are
            // neither expressions nor references; the three string-function cases quote whenever
            // omitQuotes is false, whatever the type. Qty, Number, EQ and 5 give item.Qty == 5,
            // while Name, no type, Contains and abc give string.contains(item.Name,'abc'). An
            // operator without a case leaves the result empty.
            switch (filterOperator)
            {
                case FilterChangerOperators.EQ:
                    result += "item." + columnName + " == ";
                    if (valueType.Value == DataElementInfoTypes.String && !omitQuotes)
                    {
                        result += "'" + compareValue + "'";
                    }
                    else
                    {
                        result += compareValue;
                    }
                    break;

                case FilterChangerOperators.LT:
                    result = "item." + columnName + " < " + ((valueType.Value == DataElementInfoTypes.String && !omitQuotes) ? "'" + compareValue + "'" : compareValue);
                    break;

                case FilterChangerOperators.LE:
                    result = "item." + columnName + " <= " + ((valueType.Value == DataElementInfoTypes.String && !omitQuotes) ? "'" + compareValue + "'" : compareValue);
                    break;

                case FilterChangerOperators.GE:
                    result = "item." + columnName + " >= " + ((valueType.Value == DataElementInfoTypes.String && !omitQuotes) ? "'" + compareValue + "'" : compareValue);
                    break;

                case FilterChangerOperators.GT:
                    result = "item." + columnName + " > " + ((valueType.Value == DataElementInfoTypes.String && !omitQuotes) ? "'" + compareValue + "'" : compareValue);
                    break;

                // Not-equal is written as ~=, not !=.
                case FilterChangerOperators.NE:
                    result += "item." + columnName + " ~= ";
                    if (valueType.Value == DataElementInfoTypes.String && !omitQuotes)
                    {
                        result += "'" + compareValue + "'";
                    }
                    else
                    {
                        result += compareValue;
                    }
                    break;

                case FilterChangerOperators.StartWith:
                    if (omitQuotes)
                    {
                        result = "string.startsWith(item." + columnName + "," + compareValue + ")";
                    }
                    else
                    {
                        result = "string.startsWith(item." + columnName + ",'" + compareValue + "')";
                    }
                    break;

                case FilterChangerOperators.EndsWith:
                    if (omitQuotes)
                    {
                        result = "string.endsWith(item." + columnName + "," + compareValue + ")";
                    }
                    else
                    {
                        result = "string.endsWith(item." + columnName + ",'" + compareValue + "')";
                    }
                    break;

                case FilterChangerOperators.Contains:
                    if (omitQuotes)
                    {
                        result = "string.contains(item." + columnName + "," + compareValue + ")";
                    }
                    else
                    {
                        result = "string.contains(item." + columnName + ",'" + compareValue + "')";
                    }
                    break;
            }

            return result;
        }
    }
}
