/*
 * Join kinds for a query list step: inner, full, left and right.
 */
namespace Obdenix.Runtime
{
    public enum QueryListElementAppliedStepJoinTypes
    {
        InnerJoin,
        FullJoin,
        LeftJoin,
        RightJoin
    }
}
