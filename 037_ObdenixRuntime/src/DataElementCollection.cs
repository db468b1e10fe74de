/*
 * Concrete collection of data elements of any kind, adding nothing to its base.
 */
namespace Obdenix.Runtime
{
    public class DataElementCollection : DataElementBaseCollection<DataElement>
    {
        #region Members
        #endregion

        #region Properties
        #endregion

        #region Methods
        #endregion
    }
}
