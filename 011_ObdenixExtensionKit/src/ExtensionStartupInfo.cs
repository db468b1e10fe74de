/*
 * Serializable startup record for an extension: id, class name, parameter text, and assembly name
 * and path. In ExtensionBase only Parameters is read, through the host's service lookup.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class ExtensionStartupInfo
{
    [JsonPropertyName("id")]
    [DataMember(Order = 0)]
    public string ID { get; set; }

    [JsonPropertyName("c")]
    [DataMember(Order = 1)]
    public string Class { get; set; }

    [JsonPropertyName("p")]
    [DataMember(Order = 2)]
    public string Parameters { get; set; }

    [JsonPropertyName("an")]
    [DataMember(Order = 3)]
    public string AssemblyName { get; set; }

    [JsonPropertyName("ap")]
    [DataMember(Order = 4)]
    public string FullAssemblyPath { get; set; }
}
