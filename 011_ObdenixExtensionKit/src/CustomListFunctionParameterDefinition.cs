/*
 * Abstract serializable base for function parameter definitions: name, type text and description,
 * written to JSON under the keys n, t and d.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public abstract class CustomListFunctionParameterDefinition
{
    [JsonPropertyName("n")]
    [DataMember(Order = 0)]
    public string Name { get; set; }

    [JsonPropertyName("t")]
    [DataMember(Order = 1)]
    public string Type { get; set; }

    [JsonPropertyName("d")]
    [DataMember(Order = 2)]
    public string Description { get; set; }
}
