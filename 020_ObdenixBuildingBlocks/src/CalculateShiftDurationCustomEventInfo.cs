namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "csharp_calculate_shift_duration" block.
    /// </summary>
    public class CalculateShiftDurationCustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CalculateShiftDurationCustomEventInfo"/> is added or removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if added; otherwise, <c>false</c>.
        /// </value>
        public bool Added { get; set; }

        /// <summary>
        /// Gets or sets the number of shown "if" blocks.
        /// </summary>
        public uint Number { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculateShiftDurationCustomEventInfo"/> class.
        /// </summary>
        /// <param name="added">Set to <c>true</c> if added, <c>false</c> if removed.</param>
        /// <param name="number">The number.</param>
        public CalculateShiftDurationCustomEventInfo(bool added, uint number)
        {
            // Added tells listeners whether this change added or removed a shown part; Number is
            // the count that goes with it.
            this.Added = added;
            // Unsigned, so a negative count cannot be stored.
            this.Number = number;
        }
        #endregion
    }
}
