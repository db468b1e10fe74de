namespace Obdenix.Runtime
{
    /// <summary>
    /// Texts to represent the results of <see cref="PlatformHelper.LastInstallationResult"/>.
    /// </summary>
    internal enum ResultTextIDs
    {
        /// <summary>
        /// Each ID except None matches the text constant of the same name in ResultTexts.
        /// </summary>
        None = 0,
        NoExtensionDefinition = 1,
        NoCustomListDefinition = 2,
        NoCustomListDefinitions = 3,
    }

    internal static class ResultTexts
    {
        /// <summary>
        /// Format strings: {0} and {1} are filled with IDs, in the order the text shows.
        /// </summary>
        public const string NoExtensionDefinition = "Unable to retrieve the definition from the extension with ID '{0}'.";
        public const string NoCustomListDefinition = "Unable to retrieve the definition of the CustomList with ID '{0}' from the extension with ID '{1}'.";
        public const string NoCustomListDefinitions = "Unable to retrieve all the CustomList definitions from the extension with ID '{0}'.";
    }
}
