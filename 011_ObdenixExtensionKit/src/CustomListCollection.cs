/*
 * Finds a list by its definition ID, ignoring case.
 */
namespace Obdenix.ExtensionKit
{
    public class CustomListCollection : ItemCollection<ICustomList>
    {
        public ICustomList this[string id] => GetByStringSelector(id, i => i?.GetDefinition()?.Value?.ID);
    }
}
