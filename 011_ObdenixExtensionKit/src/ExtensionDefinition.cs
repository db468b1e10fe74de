using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

/// <summary>
/// Short JSON names and DataMember order are the wire contract; keep them stable.
/// </summary>
[DataContract]
[DebuggerDisplay("{ID}")]
public class ExtensionDefinition
{
    [JsonPropertyName("id")]
    [DataMember(Order = 0)]
    public string ID { set; get; }

    [JsonPropertyName("n")]
    [DataMember(Order = 1)]
    public string Name { set; get; }

    [JsonPropertyName("d")]
    [DataMember(Order = 2)]
    public string Description { set; get; }

    [JsonPropertyName("v")]
    [DataMember(Order = 3)]
    public string Version { set; get; }

    [JsonPropertyName("mv")]
    [DataMember(Order = 4)]
    public string MinVersion { set; get; }

    [JsonPropertyName("a")]
    [DataMember(Order = 5)]
    public string Author { set; get; }

    [JsonPropertyName("c")]
    [DataMember(Order = 6)]
    public string Company { set; get; }

    [JsonPropertyName("cr")]
    [DataMember(Order = 7)]
    public string Copyright { set; get; }
}
