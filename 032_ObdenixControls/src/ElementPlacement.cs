namespace Obdenix.Controls
{
    /// <summary>
    /// Specifies the placement of an element.
    /// </summary>
    public enum ElementPlacement
    {
        /// <summary>
        /// None is zero, so a default value means no placement.
        /// </summary>
        None = 0,
        Top = 1,
        Left = 2,
        Right = 3,
        Bottom = 4
    }
}
