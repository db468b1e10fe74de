/*
 * Declares a custom list's identity and capabilities: its ID, name and description, whether
 * property input is possible and with which defaults, its static functions, and whether it
 * supports dynamic functions and push-only updates.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    [DebuggerDisplay("{ID}")]
    public class CustomListDefinition
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("id")]
        public string ID { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("n")]
        public string Name { get; set; }

        [DataMember(Order = 2)]
        [JsonPropertyName("d")]
        public string Description { get; set; }

        [DataMember(Order = 3)]
        [JsonPropertyName("pip")]
        public bool PropertyInputPossible { get; set; }

        [DataMember(Order = 4)]
        [JsonPropertyName("pid")]
        public CustomListPropertyDefinitionCollection PropertyInputDefaults { get; set; }

        [DataMember(Order = 5)]
        [JsonPropertyName("f")]
        public CustomListFunctionDefinitionCollection Functions { get; set; }

        [DataMember(Order = 6)]
        [JsonPropertyName("sdf")]
        public bool SupportsDynamicFunctions { get; set; }

        [DataMember(Order = 7)]
        [JsonPropertyName("spo")]
        public bool SupportsPushOnly { get; set; }

        /// <summary>
        /// Both collections start empty so that readers can iterate without a null check; the
        /// setters still allow null, which GetDefinition guards against.
        /// </summary>
        public CustomListDefinition() 
        {
            PropertyInputDefaults = new CustomListPropertyDefinitionCollection();
            Functions = new CustomListFunctionDefinitionCollection();
        }
    }
}
