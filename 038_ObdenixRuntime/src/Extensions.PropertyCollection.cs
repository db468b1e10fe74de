/*
 * Evaluates each property of a PropertyCollection as script text and collects the results under
 * the property names.
 */
using Obdenix.ExtensionKit;

namespace Obdenix.Runtime
{
    static class PropertyCollectionExtensions
    {

        public static KeyValueItemCollection ToEvaluatedPropertyCollection(this PropertyCollection value, CustomListPropertyDefinitionCollection propertyInputDefaults, string baseID)
        {
            if (value != null)
            {
                KeyValueItemCollection des = new KeyValueItemCollection();
                PropertyCollection src = value as PropertyCollection;
                foreach (Property p in src)
                {
                    // The evaluation ID joins baseID, an underscore and the property name after
                    // ConvertToValidName, while the output key stays the unconverted name.
                    string id = baseID + "_" + ConvertHelper.ConvertToValidName(p.Name);
                    string val = ScriptHelper.EvalText(id, p.Value, true);
                    des.Add(p.Name, val);
                }
                return des;
            }
            // A null collection yields null rather than an empty collection.
            return null;
        }
    }
}
