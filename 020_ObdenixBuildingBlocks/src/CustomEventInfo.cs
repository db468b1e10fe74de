namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of a block.
    /// </summary>
    public abstract class CustomEventInfo
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomEventInfo"/> class.
        /// </summary>
        protected CustomEventInfo()
        {
        }
        #endregion
    }
}
