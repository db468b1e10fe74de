namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A row of the unused-hubflows dialog.
    /// </summary>
    public class UnusedHubflowInfo
    {
        public string Name { get; set; }
    }
}
