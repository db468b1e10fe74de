namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A row of the unused-resources dialog.
    /// </summary>
    public class UnusedResourceInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
