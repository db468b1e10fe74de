namespace Obdenix.Designer
{
    /// <summary>
    /// The functions of a group-by step; the runtime's query (037) runs each name as a Dynamic LINQ aggregate, and
    /// DistCount as a distinct count.
    /// </summary>
    public enum AggregateFunctions
    {
        Sum,
        Average,
        Min,
        Max,
        Count,
        DistCount
    }
}
