using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "WebAuthInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "WebAuthTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class WebAuthInfoConverter : InfoObjectJsonConverter<WebAuthInfo>
{
    /// <summary>
    /// Web authentication settings pick their concrete class from the "WebAuthTypeName" value.
    /// </summary>
    protected override string PropertyName => "WebAuthTypeName";
}
