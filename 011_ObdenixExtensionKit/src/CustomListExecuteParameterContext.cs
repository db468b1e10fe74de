/*
 * Adds the target list's name to the function name, tag and values of an execute context.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListExecuteParameterContext : CustomListExecuteContext
    {
        [DataMember(Order = 3)]
        [JsonPropertyName("ln")]
        public string ListName { get; set; }
    }
}
