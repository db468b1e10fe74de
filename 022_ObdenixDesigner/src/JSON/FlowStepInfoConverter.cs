using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "FlowStepInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "FlowStepTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class FlowStepInfoConverter : InfoObjectJsonConverter<FlowStepInfo>
{
    /// <summary>
    /// Flow steps pick their concrete class from the "FlowStepTypeName" value in the data models
    /// namespace.
    /// </summary>
    protected override string PropertyName => "FlowStepTypeName";
}
