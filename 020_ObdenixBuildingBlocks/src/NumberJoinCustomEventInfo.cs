namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "number_join" block.
    /// </summary>
    public class NumberJoinCustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NumberJoinCustomEventInfo"/> is added or removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if added; otherwise, <c>false</c>.
        /// </value>
        public bool Added { get; set; }

        /// <summary>
        /// Gets or sets the number of shown inline inputs.
        /// </summary>
        public uint Number { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberJoinCustomEventInfo"/> class.
        /// </summary>
        /// <param name="added">Set to <c>true</c> if added, <c>false</c> if removed.</param>
        /// <param name="number">The number of shown inline inputs.</param>
        public NumberJoinCustomEventInfo(bool added, uint number)
        {
            // Added says whether an inline input was added or removed; Number is the count of
            // shown inputs.
            this.Added = added;
            // Unsigned, so a negative count cannot be stored.
            this.Number = number;
        }
        #endregion
    }
}
