/*
 * Holds OData entity properties, supports lookup by name through a string indexer, and clones each
 * property when the collection is cloned.
 */
namespace Obdenix.Designer.DataModels.Data.OData
{
    public class ODataEntityPropertyInfoCollection : InfoObjectCollection<ODataEntityPropertyInfo>
    {
        public ODataEntityPropertyInfo this[string name]
        {
            // Lookup passes each property's Name to GetByStringSelector as the key.
            get { return GetByStringSelector(name, s => s.Name); }
        }

        protected override object CloneOverride()
        {
            ODataEntityPropertyInfoCollection clone = new ODataEntityPropertyInfoCollection();

            foreach (ODataEntityPropertyInfo property in this)
            {
                clone.Add(property.Clone() as ODataEntityPropertyInfo);
            }

            return clone;
        }
    }
}
