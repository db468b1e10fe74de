namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_show_screen" block.
    /// </summary>
    public class PBGetScreenControlCustomEventInfo : CustomEventInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether the custom screen input was inserted.
        /// </summary>
        public bool InsertCustom { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PBGetScreenControlCustomEventInfo"/> class.
        /// </summary>
        /// <param name="insertCustom">Set to <c>true</c> if the custom screen input was inserted.</param>
        public PBGetScreenControlCustomEventInfo(bool insertCustom)
        {
            this.InsertCustom = insertCustom;
        }
    }
}
