namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "controls_ifelse2" block.
    /// </summary>
    public class ControlsIfElse2CustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ControlsIfElse2CustomEventInfo"/> is added or removed.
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
        /// Initializes a new instance of the <see cref="ControlsIfElse2CustomEventInfo"/> class.
        /// </summary>
        /// <param name="added">Set to <c>true</c> if added, <c>false</c> if removed.</param>
        /// <param name="number">The number of shown "if" blocks.</param>
        public ControlsIfElse2CustomEventInfo(bool added, uint number)
        {
            // Added says whether the change added or removed an "if" part; Number is the shown
            // count that goes with it.
            this.Added = added;
            // Unsigned, so a negative count cannot be stored.
            this.Number = number;
        }
        #endregion
    }
}
