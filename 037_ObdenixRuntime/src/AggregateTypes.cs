/*
 * Names three aggregations of a set of values: minimum, maximum and sum.
 */
namespace Obdenix.Runtime
{
    public enum AggregateTypes
    {
        Min,
        Max,
        Sum
    }
}
