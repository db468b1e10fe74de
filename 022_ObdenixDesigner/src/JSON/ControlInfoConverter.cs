using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "ControlInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "ControlTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class ControlInfoConverter : InfoObjectJsonConverter<ControlInfo>
{
    /// <summary>
    /// Controls pick their concrete class from the "ControlTypeName" value in the same namespace as
    /// ControlInfo.
    /// </summary>
    protected override string PropertyName => "ControlTypeName";
}
