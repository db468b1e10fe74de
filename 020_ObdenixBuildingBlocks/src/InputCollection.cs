/*
 * Adds First and Last accessors to the named input collection; both return null instead of
 * throwing when the collection is empty.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents a collection of inputs.
    /// </summary>
    public class InputCollection : NamedCollection<Input>
    {
        public Input First
        {
            get { return this.Count > 0 ? this[0] : null; }
        }


        public Input Last
        {
            get { return this.Count > 0 ? this[this.Count - 1] : null; }
        }
    }
}
