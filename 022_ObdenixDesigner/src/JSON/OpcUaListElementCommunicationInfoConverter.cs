using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "OpcUaListElementCommunicationInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "CommunicationInfoTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class OpcUaListElementCommunicationInfoConverter : InfoObjectJsonConverter<OpcUaListElementCommunicationInfo>
{
    /// <summary>
    /// OPC UA list communication settings pick their concrete class from
    /// "CommunicationInfoTypeName".
    /// </summary>
    protected override string PropertyName => "CommunicationInfoTypeName";
}
