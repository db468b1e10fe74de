namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides data for <see cref="Block.Changed"/> event. This class is thread-safe.
    /// </summary>
    public class BlockChangedEventArgs : UndoableEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the unique ID of the event.
        /// </summary>
        public string EventID { get; }

        /// <summary>
        /// Gets the old value of the block element. Ignored if the <see cref="EventID"/> is not field, enabled, or disabled.
        /// </summary>
        public object OldValue { get; }

        /// <summary>
        /// Gets the new value of the block element. Ignored if the <see cref="EventID"/> is not field, enabled, or disabled.
        /// </summary>
        public object NewValue { get; }

        /// <summary>
        /// Gets the custom information regarding the change event.
        /// </summary>
        public CustomEventInfo CustomInfo { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockChangedEventArgs"/> class.
        /// </summary>
        /// <param name="eventID">The ID of the event.</param>
        public BlockChangedEventArgs(string eventID)
        {
            // Null or empty IDs throw; OldValue, NewValue and CustomInfo stay null for this
            // overload.
            this.EventID = eventID.GetOrThrowIfNullOrEmpty(nameof(eventID));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockChangedEventArgs"/> class.
        /// </summary>
        /// <param name="eventID">The ID of the event.</param>
        /// <param name="oldValue">The old value of the block element.</param>
        /// <param name="newValue">The new value of the block element.</param>
        public BlockChangedEventArgs(string eventID, object oldValue, object newValue)
        {
            // Same ID check as above; the old and new values are stored as given and may be null.
            this.EventID = eventID.GetOrThrowIfNullOrEmpty(nameof(eventID));
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockChangedEventArgs"/> class.
        /// </summary>
        /// <param name="customInfo">The custom information regarding the change event.</param>
        public BlockChangedEventArgs(CustomEventInfo customInfo)
        {
            // The ID is always Custom here; a null customInfo is stored without a check, and
            // OldValue and NewValue stay null.
            this.EventID = EventIDs.Custom;
            this.CustomInfo = customInfo;
        }
        #endregion
    }
}
