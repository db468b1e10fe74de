/*
 * Holds one date-time column filter rule: two operands with their own date formats, a comparison
 * operator, and whether the time part is ignored.
 */
using System.Diagnostics;

namespace Obdenix.Runtime;

[DebuggerDisplay("{Left}, {Operator}, {Right}, {LeftFormat}, {RightFormat}, {IgnoreTime}")]
public class QueryListElementAppliedStepFilterByDateTimeColumnsRule
{
    public string Left { get; set; }
    public string LeftFormat { get; set; }
    public QueryListElementAppliedStepFilterByDateTimeColumnsOperators Operator { get; set; }
    public string Right { get; set; }
    public string RightFormat { get; set; }
    public bool IgnoreTime { get; set; }
}
