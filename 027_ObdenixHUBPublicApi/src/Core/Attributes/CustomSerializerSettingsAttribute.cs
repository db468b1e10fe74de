namespace Obdenix.HUB.Public.Api.Core.Attributes;

/// <summary>
///   Attribute for denoting custom serializer settings to use.
/// </summary>
/// <param name="resolverType">Resolver type.</param>
[AttributeUsage(AttributeTargets.Method)]
public class CustomSerializerSettingsAttribute(Type resolverType) : Attribute
{
    /// <summary>
    /// Type of the contract resolver used to serialise the result of the annotated action.
    /// </summary>
    public Type ResolverType { get; } = resolverType;
}
