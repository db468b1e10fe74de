/*
 * One named string value, as used in a list's properties, serialized with short JSON keys.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class KeyValueItem
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("n")]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("v")]
        public string Value { get; set; }
    }
}
