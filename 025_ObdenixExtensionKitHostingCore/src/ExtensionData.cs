/*
 * Holds what the host learns about one extension, and can be serialized both by System.Text.Json
 * under short property names and by data-contract serializers in a fixed member order.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    /// <summary>
    /// Provides information about an extension to the host
    /// </summary>
    [DataContract]
    public class ExtensionData
    {
        /// <summary>
        /// Keep these JSON names and DataMember orders unchanged, or data written with the current
        /// names and order will no longer map back to these properties.
        /// </summary>
        [JsonPropertyName("d")]
        [DataMember(Order = 0)]
        public ExtensionDefinition Definition { get; set; }
        [JsonPropertyName("is")]
        [DataMember(Order = 1)]
        public string IconString { get; set; }
        [JsonPropertyName("cld")]
        [DataMember(Order = 2)]
        public CustomListDefinitionCollection CustomListDefinitions { get; set; }
        [JsonPropertyName("clis")]
        [DataMember(Order = 3)]
        public Dictionary<string, string> CustomListIconStringMap { get; set; }
    }
}
