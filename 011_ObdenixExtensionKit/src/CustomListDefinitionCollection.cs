/*
 * Finds a definition by its ID, ignoring case; an unknown ID gives null.
 */
namespace Obdenix.ExtensionKit
{
    public class CustomListDefinitionCollection : ItemCollection<CustomListDefinition>
    {
        public CustomListDefinition this[string id] => GetByStringSelector(id, i => i.ID);
    }
}
