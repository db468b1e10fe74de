/*
 * Holds one rule condition, an operator and a value, and writes it as Operator=value with the
 * value escaped. Its static Encode and Decode pair is also used by ObdenixRuleChangerDataAction.
 */
using System.Diagnostics;
using System.Text;

namespace Obdenix.Designer.Controls
{
    [DebuggerDisplay("{Operator}, {Value}")]
    public class ObdenixRuleChangerData
    {
        public ObdenixRuleChangerDataOperators Operator { get; set; }

        public string Value { get; set; }

        public string ToStringRepresentation()
        {
            var builder = new StringBuilder();

            builder.Append(Operator.ToString()).Append("=");
            builder.Append(Encode(Value ?? string.Empty));

            return builder.ToString();
        }

        /// <summary>
        /// Replaces each of the characters |, ;, =, # and ~ with its own escape token, so none of
        /// them appears literally in the written value. Decode applies the reverse replacements,
        /// and null becomes an empty string in both.
        /// </summary>
        public static string Encode(string text)
        {
            return (text ?? string.Empty)
                .Replace("|", "&1*!")
                .Replace(";", "&4*!")
                .Replace("=", "&5*!")
                .Replace("#", "&2*!")
                .Replace("~", "&3*!");
        }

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
}
