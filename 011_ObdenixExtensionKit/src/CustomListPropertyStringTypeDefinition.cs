/*
 * String property type definition with masking, multi-line and selectable-value options; the
 * constructor presets TypeName to "String".
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class CustomListPropertyStringTypeDefinition : CustomListPropertyTypeDefinition
{
    [JsonPropertyName("m")]
    public bool Masked { get; set; }

    [JsonPropertyName("ml")]
    public bool MultiLine { get; set; }

    [JsonPropertyName("vals")]
    public string[] SelectableValues { get; set; }

    public CustomListPropertyStringTypeDefinition() => TypeName = typeof(string).Name;
}
