/*
 * Holds one date/time comparison rule and writes it as six semicolon-separated fields, in the
 * order the rule collection's Parse reads them back.
 */
using System.Diagnostics;
using System.Linq;
using System.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels;

[DebuggerDisplay("{Left}, {Operator}, {Right}, {LeftFormat}, {RightFormat}, {IgnoreTime}")]
class QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule
{
    public string Left { get; set; }
    public string LeftFormat { get; set; }
    public QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators Operator { get; set; }
    public string Right { get; set; }
    public string RightFormat { get; set; }
    public bool IgnoreTime { get; set; }

    public string ToStringRepresentation()
    {
        var buffer = new StringBuilder();
        buffer.Append(this.Left).Append(";");
        buffer.Append(this.Operator.ToString()).Append(";");
        buffer.Append(this.Right).Append(";");
        buffer.Append(this.LeftFormat).Append(";");
        buffer.Append(this.RightFormat).Append(";");
        // IgnoreTime is lowercased so the last field reads "true" or "false". For example, Left A,
        // Right B, empty formats and IgnoreTime true give A;X;B;;;true, where X is the operator's
        // enum name.
        buffer.Append(this.IgnoreTime.ToString().ToLowerInvariant());
        return buffer.ToString();
    }
}
