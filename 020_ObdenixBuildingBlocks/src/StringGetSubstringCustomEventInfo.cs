namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "string_get_substring" block.
    /// </summary>
    public class StringGetSubstringCustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StringGetSubstringCustomEventInfo"/> is added or removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if added; otherwise, <c>false</c>.
        /// </value>
        public bool Shown { get; set; }

        /// <summary>
        /// Gets or sets the number of shown end number.
        /// </summary>
        public string Number { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringGetSubstringCustomEventInfo"/> class.
        /// </summary>
        /// <param name="shown">Set to <c>true</c> if shown, <c>false</c> if removed.</param>
        /// <param name="number">The end number.</param>
        public StringGetSubstringCustomEventInfo(bool shown, string number)
        {
            // Shown says whether the end part is visible; Number is kept as a string and is not
            // parsed here.
            this.Shown = shown;
            // Stored as given, so it may be null or empty.
            this.Number = number;
        }
        #endregion
    }
}
