/*
 * Holds one property assignment and writes it as PropertyName=value. Only the value is escaped
 * with ObdenixRuleChangerData.Encode, and a null value is written as empty.
 */
using System.Diagnostics;
using System.Text;

namespace Obdenix.Designer.Controls
{
    [DebuggerDisplay("{PropertyName}, {Value}")]
    public class ObdenixRuleChangerDataAction
    {
        public string PropertyName { get; set; }

        public string Value { get; set; }

        public string ToStringRepresentation()
        {
            var builder = new StringBuilder();

            builder.Append(PropertyName).Append("=");
            builder.Append(ObdenixRuleChangerData.Encode(Value ?? string.Empty));

            return builder.ToString();
        }
    }
}
