namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Property-grid category names of the runtime controls' properties.
    /// </summary>
    internal static class CommonCategory
    {
        public const string Icon = "Icon";
    }
}
