namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "string_char_at" block.
    /// </summary>
    public class StringCharAtCustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StringCharAtCustomEventInfo"/> is added or removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if added; otherwise, <c>false</c>.
        /// </value>
        public bool Added { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringCharAtCustomEventInfo"/> class.
        /// </summary>
        /// <param name="added">Set to <c>true</c> if added, <c>false</c> if removed.</param>
        public StringCharAtCustomEventInfo(bool added)
        {
            // The only data here is whether the optional part was added or removed; no count
            // travels with it.
            this.Added = added;
        }
        #endregion
    }
}
