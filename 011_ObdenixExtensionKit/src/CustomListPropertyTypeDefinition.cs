/*
 * Abstract base for property type definitions. System.Text.Json writes a "$t" discriminator of 1,
 * 2 or 3 and uses it to pick the string, number or boolean subtype when reading.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$t")]
[JsonDerivedType(typeof(CustomListPropertyStringTypeDefinition), 1)]
[JsonDerivedType(typeof(CustomListPropertyNumberTypeDefinition), 2)]
[JsonDerivedType(typeof(CustomListPropertyBooleanTypeDefinition), 3)]
public abstract class CustomListPropertyTypeDefinition
{
    [JsonPropertyName("tn")]
    public string TypeName { get; set; }
}
