/*
 * Describes a function that a custom list offers: its name, its description, whether it is static,
 * and its input and return parameter definitions. CustomListBase.GetDefinition marks the functions
 * from a list's definition as static.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListFunctionDefinition
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("n")]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("d")]
        public string Description { get; set; }

        [DataMember(Order = 2)]
        [JsonPropertyName("s")]
        public bool IsStatic { get; set; }

        /// <summary>
        /// Both parameter collections start empty, so a function without parameters is not left
        /// holding null collections.
        /// </summary>
        [DataMember(Order = 3)]
        [JsonPropertyName("ip")]
        public CustomListFunctionInputParameterDefinitionCollection InputParameters { get; set; }
            = new CustomListFunctionInputParameterDefinitionCollection();

        [DataMember(Order = 4)]
        [JsonPropertyName("rp")]
        public CustomListFunctionReturnParameterDefinitionCollection ReturnParameters { get; set; }
            = new CustomListFunctionReturnParameterDefinitionCollection();
    }

    public class CustomListFunctionDefinitionCollection : ItemCollection<CustomListFunctionDefinition>
    {
        /// <summary>
        /// Name lookup ignores case; an unknown name gives null.
        /// </summary>
        public CustomListFunctionDefinition this[string name] => GetByStringSelector(name, i => i.Name);
    }
}
