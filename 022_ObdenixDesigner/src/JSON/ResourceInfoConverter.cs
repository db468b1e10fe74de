using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "ResourceInfo" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains the "ResourceTypeName" property to determine the concrete type of the object to be created.</para>
/// </remarks>
internal class ResourceInfoConverter : InfoObjectJsonConverter<ResourceInfo>
{
    /// <summary>
    /// Resources pick their concrete class from the "ResourceTypeName" value in the data models
    /// namespace.
    /// </summary>
    protected override string PropertyName => "ResourceTypeName";
}
