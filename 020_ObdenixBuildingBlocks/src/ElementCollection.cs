/*
 * Collection of elements whose First and Last return null instead of throwing when it is empty.
 */
namespace Obdenix.BuildingBlocks
{
    public class ElementCollection : ValueCollection<Element>
    {
        #region Properties

        public Element First
        {
            get => this.Count > 0 ? this[0] : null;
        }

        public Element Last
        {
            get => this.Count > 0 ? this[this.Count - 1] : null;
        }
        #endregion

        public ElementCollection()
        {
        }
    }
}
