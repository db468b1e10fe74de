using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "SfChartAxisInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "AxisTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class SfChartAxisInfoConverter : InfoObjectJsonConverter<SfChartAxisInfo>
{
    /// <summary>
    /// Chart axes pick their concrete class from the "AxisTypeName" value in the data models
    /// namespace.
    /// </summary>
    protected override string PropertyName => "AxisTypeName";
}
