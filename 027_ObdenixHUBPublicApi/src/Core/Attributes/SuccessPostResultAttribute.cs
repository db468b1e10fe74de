namespace Obdenix.HUB.Public.Api.Core.Attributes;

/// <summary>
///   Attribute for denoting successful status codes for a POST call for documentation generation.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class SuccessPostResultAttribute : Attribute {}
