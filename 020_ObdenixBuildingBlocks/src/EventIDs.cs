namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides IDs for <see cref="Block.Changed"/> events by <see cref="BlockChangedEventArgs.EventID"/>.
    /// </summary>
    public static class EventIDs
    {
        /// <summary>
        /// Gets the ID of an event that is raised when a field changes value.
        /// </summary>
        public static string Field = "field";

        /// <summary>
        /// Gets the ID of an event that is raised to report a custom change.
        /// </summary>
        public static string Custom = "custom";

        /// <summary>
        /// Gets the ID of an event that is raised when the comment text changes.
        /// </summary>
        public static string Comment = "comment";

        /// <summary>
        /// Gets the ID of an event that is raised when the block is enabled.
        /// </summary>
        public static string Enabled = "enabled";

        /// <summary>
        /// Gets the ID of an event that is raised when the block is disabled.
        /// </summary>
        public static string Disabled = "disabled";
    }
}
