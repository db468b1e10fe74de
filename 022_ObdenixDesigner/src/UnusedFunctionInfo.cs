namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A row of the unused-functions dialog.
    /// </summary>
    public class UnusedFunctionInfo
    {
        public string Name { get; set; }
    }
}
