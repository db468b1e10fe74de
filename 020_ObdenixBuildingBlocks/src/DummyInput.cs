namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Dummy input that is used by the GUI to detect connection position.
    /// This class is internal and must not be used from any additional block implementation!
    /// </summary>
    public class DummyInput : Input 
    {
        #region Constructors

        /// <summary>
        /// Adds nothing to Input; the type alone marks this input.
        /// </summary>
        public DummyInput(Block sourceBlock, string name)
            : base(sourceBlock, name)
        {
        }

        #endregion
    }
}
