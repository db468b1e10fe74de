/*
 * Comparison operators for filtering query list steps by date-time columns.
 */
namespace Obdenix.Runtime
{
    public enum QueryListElementAppliedStepFilterByDateTimeColumnsOperators
    {
        LT,
        LE,
        EQ,
        GE,
        GT,
        NE
    }
}
