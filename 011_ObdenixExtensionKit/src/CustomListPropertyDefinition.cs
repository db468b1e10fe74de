/*
 * Serializable definition of one custom list property: name, value text, type definition and a
 * fixed flag. It also has obsolete flags whose messages point to TypeDefinition instead.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class CustomListPropertyDefinition
{
    [JsonPropertyName("n")]
    [DataMember(Order = 0)]
    public string Name { get; set; }

    [JsonPropertyName("v")]
    [DataMember(Order = 1)]
    public string Value { get; set; }

    /// <summary>
    /// In JSON this carries a "$t" discriminator that selects the concrete type definition.
    /// </summary>
    [JsonPropertyName("td")]
    [DataMember(Order = 2)]
    public CustomListPropertyTypeDefinition TypeDefinition { get; set; }

    [JsonPropertyName("m")]
    [DataMember(Order = 3)]
    [Obsolete("Use TypeDefinition to define this value.")]
    public bool Masked { get; set; }

    [JsonPropertyName("ep")]
    [DataMember(Order = 4)]
    [Obsolete("Parameters are now always evaluated.")]
    public bool EvalParameters { get; set; }

    [JsonPropertyName("f")]
    [DataMember(Order = 5)]
    public bool Fixed { get; set; }

    [JsonPropertyName("ml")]
    [DataMember(Order = 6)]
    [Obsolete("Use TypeDefinition to define this value.")]
    public bool MultiLine { get; set; }

    [JsonPropertyName("sv")]
    [DataMember(Order = 7)]
    [Obsolete("Use TypeDefinition to define this value.")]
    public string[] SelectableValues { get; set; }

    /// <summary>
    /// Fixed starts true for instances built in code or by System.Text.Json. DataContractSerializer
    /// skips constructors, so there a missing member leaves it false.
    /// </summary>
    public CustomListPropertyDefinition() => Fixed = true;
}
