/*
 * Indexes columns by name, ignoring case; an unknown name gives null.
 */
namespace Obdenix.ExtensionKit
{
    public class CustomListColumnCollection : ItemCollection<CustomListColumn>
    {
        public CustomListColumn this[string name] => GetByStringSelector(name, i => i.Name);
    }
}
