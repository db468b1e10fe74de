using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "SfChartSeriesInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "SeriesTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class SfChartSeriesInfoConverter : InfoObjectJsonConverter<SfChartSeriesInfo>
{
    /// <summary>
    /// Chart series pick their concrete class from the "SeriesTypeName" value in the data models
    /// namespace.
    /// </summary>
    protected override string PropertyName => "SeriesTypeName";
}
