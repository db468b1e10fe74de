using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "DataElementInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "ElementTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class DataElementInfoConverter : InfoObjectJsonConverter<DataElementInfo>
{
    /// <summary>
    /// Data elements pick their concrete class from the "ElementTypeName" value in the data models
    /// namespace.
    /// </summary>
    protected override string PropertyName => "ElementTypeName";
}
