/*
 * Boolean property type definition; the constructor presets TypeName to "Boolean".
 */
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class CustomListPropertyBooleanTypeDefinition : CustomListPropertyTypeDefinition
{
    public CustomListPropertyBooleanTypeDefinition() => TypeName = typeof(bool).Name;
}
