/*
 * Collection of property definitions that can also be indexed by property name.
 */
namespace Obdenix.ExtensionKit;

public class CustomListPropertyDefinitionCollection : ItemCollection<CustomListPropertyDefinition>
{
    public CustomListPropertyDefinition this[string name] => GetByStringSelector(name, i => i.Name);
}
