namespace Obdenix.Runtime
{
    /// <summary>
    /// Collection of obdenixs.
    /// </summary>
    internal class ObdenixDescriptionCollection : DataCollection<ObdenixDescription>
    {
        /// <summary>
        /// Gets the obdenix by the id.
        /// </summary>
        public ObdenixDescription this[string id] => GetByStringSelector(id, d => d.ID);
    }
}
