namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// A data-source binding (source, column and row) as it goes through the clipboard, as JSON after a prefix.
    /// </summary>
    public class DataBindingClipboardData
    {
        public string DataSourceName { get; set; }

        public string ColumnName { get; set; }

        public string Row { get; set; }
    }
}
