using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "FlowTriggerInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "FlowTriggerTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class FlowTriggerInfoConverter : InfoObjectJsonConverter<FlowTriggerInfo>
{
    /// <summary>
    /// Flow triggers pick their concrete class from the "FlowTriggerTypeName" value in the data
    /// models namespace.
    /// </summary>
    protected override string PropertyName => "FlowTriggerTypeName";
}
