/*
 * Collection of input parameter definitions that can also be indexed by parameter name.
 */
namespace Obdenix.ExtensionKit;

public class CustomListFunctionInputParameterDefinitionCollection : ItemCollection<CustomListFunctionInputParameterDefinition>
{
    public CustomListFunctionInputParameterDefinition this[string name] => GetByStringSelector(name, i => i.Name);
}
