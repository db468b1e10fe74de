namespace Obdenix.HUB.Common;

/// <summary>
/// Describes a request property for the MCP tool list: its description and whether it must be given.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class McpParameterAttribute : Attribute
{
    public string Description { get; }
    public bool IsRequired { get; }

    public McpParameterAttribute(string description, bool mandatory = false)
    {
        Description = description;
        IsRequired = mandatory;
    }
}
