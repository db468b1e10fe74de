/*
 * Per-session MCP state: identifier, timestamps, initialization flag, and the caller's user group
 * and granted scopes.
 */
namespace Obdenix.HUB.Public.Api;

public class McpSession
{
    public string Id { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime LastActivity { get; set; } = DateTime.UtcNow;
    public bool IsInitialized { get; set; }
    public int UserGroupId { get; set; }
    public List<string> Scopes { get; set; } = new();
}
