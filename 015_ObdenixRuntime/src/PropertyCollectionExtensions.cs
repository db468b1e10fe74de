/*
 * Turns a property collection into key/value pairs whose values have been run through script
 * evaluation, each under its own id made of baseID, an underscore and the name passed through
 * ConvertToValidName; a null collection yields null and the original names are kept as keys.
 */
using Obdenix.ExtensionKit;


namespace Obdenix.Runtime
{
    static class PropertyCollectionExtensions
    {
        public static KeyValueItemCollection ToEvaluatedPropertyCollection(this PropertyCollection value, CustomListPropertyDefinitionCollection propertyInputDefaults, string baseID)
        {
            if (value == null) return null;

            var properties = new KeyValueItemCollection();

            foreach (var property in value)
            {
                var evaluatedValue = ScriptHelper.EvalText(baseID + "_" + ConvertHelper.ConvertToValidName(property.Name), property.Value, true);

                properties.Add(property.Name, evaluatedValue);
            }

            return properties;
        }
    }
}
