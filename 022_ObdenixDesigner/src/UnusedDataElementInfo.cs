namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A row of the unused data sources or variables dialog.
    /// </summary>
    public class UnusedDataElementInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// True for a reloadable list that is switched off.
        /// </summary>
        public bool IsDeactivated { get; set; }

        /// <summary>
        /// True for a reloadable list, the only kind that can be switched off.
        /// </summary>
        public bool IsDeactivatable { get; set; }

        /// <summary>
        /// "✓" when the element has a Refreshed event script, else empty.
        /// </summary>
        public string RefreshedScript { get; set; }
    }
}
