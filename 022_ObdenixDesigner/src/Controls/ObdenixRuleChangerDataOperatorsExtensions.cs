/*
 * Sorts operators into text-matching ones and the rest: only Contains, StartWith and EndsWith
 * count as string comparisons here, so EQ and NE do not.
 */
namespace Obdenix.Designer.Controls
    {
    public static class ObdenixRuleChangerDataOperatorsExtensions
        {
        public static bool IsStringComparison(this ObdenixRuleChangerDataOperators operatorType)
            {
            return operatorType == ObdenixRuleChangerDataOperators.Contains ||
                   operatorType == ObdenixRuleChangerDataOperators.StartWith ||
                   operatorType == ObdenixRuleChangerDataOperators.EndsWith;
            }
        }
    }
