namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The value types of the scalar data elements.
    /// </summary>
    public enum DataElementInfoTypes
    {
        String,
        Number,
        Boolean,
        Time,
        Text,
        DateTime,
        QueryList
    }

    /// <summary>
    /// The kinds of data element an editor or a selection offers; a selection may combine them.
    /// </summary>
    [System.Flags]
    public enum DataElementInfoCategories
    {
        Single = 1,
        Scalar = 2,
        Object = 4,
        Tabular = 8,
        Lists = 16,
        Datasources = 32,
        TabularOrPrimitive = Tabular | Single,
        Values = Single | Scalar
    }
}
