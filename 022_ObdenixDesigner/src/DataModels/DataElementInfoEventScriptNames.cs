namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The events a data element runs scripts on (see <see cref="DataElementInfo.Events"/>); the
    /// runtime knows them by these names.
    /// </summary>
    public enum DataElementInfoEventScriptNames
    {
        /// <summary>
        /// Run after the element's value was loaded or reloaded.
        /// </summary>
        Refreshed
    }
}
