namespace Obdenix.Runtime
{
    /// <summary>
    /// The values of <see cref="Obdenix.ExtensionKit.CustomListDataServicePushInfo.Action"/> that an
    /// extension's data service sends with a live change of a custom list.
    /// </summary>
    internal static class CustomListDataServicePushAction
    {
        public const string Add = "Add";
        public const string Update = "Update";
        public const string Remove = "Remove";
    }
}
