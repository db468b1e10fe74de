/*
 * Number property type definition: an integer flag, a minimum and maximum, and optional selectable
 * values.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class CustomListPropertyNumberTypeDefinition : CustomListPropertyTypeDefinition
{
    [JsonPropertyName("i")]
    public bool Integer { get; set; }

    [JsonPropertyName("min")]
    public double Minimum { get; set; }

    [JsonPropertyName("max")]
    public double Maximum { get; set; }

    [JsonPropertyName("vals")]
    public double[] SelectableValues { get; set; }

    /// <summary>
    /// Defaults are TypeName "Double" and the full double range, so an unset definition sets no
    /// bound.
    /// </summary>
    public CustomListPropertyNumberTypeDefinition()
    {
        TypeName = typeof(double).Name;
        Minimum = double.MinValue;
        Maximum = double.MaxValue;
    }
}
