/*
 * Declares lookup of a data element by name and two add methods, AddOrIgnoreElement and
 * AddOrUpdateElement.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal interface IDataElementProvider
    {
        #region Methods

        DataElementInfo GetElement(string name);

        void AddOrIgnoreElement(DataElementInfo element);

        void AddOrUpdateElement(DataElementInfo element);

        #endregion
    }
}
