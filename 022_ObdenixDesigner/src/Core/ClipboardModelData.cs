namespace Obdenix.Designer.Core
{
    /// <summary>
    /// One clipboard entry: the object's type and its value held as a string.
    /// </summary>
    internal sealed class ClipboardModelData
    {
        #region Properties

        public Type Type { get; set; }

        public String Value { get; set; }
        #endregion
    }
}
