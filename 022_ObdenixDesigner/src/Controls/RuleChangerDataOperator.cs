/*
 * Pairs an ObdenixRuleChangerDataOperators value with display text taken from the enum member's
 * DescriptionAttribute, falling back to the member name.
 */
using System.ComponentModel;
using System.Linq;

namespace Obdenix.Designer.Controls;

[System.Diagnostics.DebuggerDisplay("{Value} {Description}")]
public class RuleChangerDataOperator
{
    public ObdenixRuleChangerDataOperators Value { get; set; }
    
    public string Description { get; set; }

    public static RuleChangerDataOperator Create(ObdenixRuleChangerDataOperators value)
    {
        var memInfo = typeof(ObdenixRuleChangerDataOperators).GetField(value.ToString());
        // Example: a member without a DescriptionAttribute gets its own name as its Description.
        var attr = memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;

        return new RuleChangerDataOperator
        {
            Value = value,
            Description = attr != null ? attr.Description : value.ToString()
        };
    }
}
