/*
 * Extends a function parameter definition with a flag that marks the input as optional.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListFunctionInputParameterDefinition : CustomListFunctionParameterDefinition
    {
        [DataMember(Order = 3)]
        [JsonPropertyName("o")]
        public bool Optional { get; set; }
    }
}
