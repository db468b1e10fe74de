using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "QueryListElementAppliedStepInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "AppliedStepTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class QueryListElementAppliedStepInfoConverter : InfoObjectJsonConverter<QueryListElementAppliedStepInfo>
{
    /// <summary>
    /// Applied query steps pick their concrete class from the "AppliedStepTypeName" value.
    /// </summary>
    protected override string PropertyName => "AppliedStepTypeName";
}
