namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A data element that holds rows under named columns.
    /// </summary>
    internal interface IListElement
    {
        ListElementColumnInfoCollection Columns { get; }

        ObjectElementInfoCollection Items { get; }
    }
}
