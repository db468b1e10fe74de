/*
 * Collection of return parameter definitions that can also be indexed by parameter name.
 */
namespace Obdenix.ExtensionKit;

public class CustomListFunctionReturnParameterDefinitionCollection : ItemCollection<CustomListFunctionReturnParameterDefinition>
{
    public CustomListFunctionReturnParameterDefinition this[string name] => GetByStringSelector(name, i => i.Name);
}
