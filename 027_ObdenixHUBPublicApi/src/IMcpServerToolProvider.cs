/*
 * Lists MCP tool definitions and runs a named tool with parameters, a user group and scopes.
 */
namespace Obdenix.HUB.Public.Api;

public interface IMcpServerToolProvider
{
    IEnumerable<McpServerToolDefinition> GetTools();
    Task<object> ExecuteToolAsync(string toolName, Dictionary<string, object> parameters, int userGroupId, List<string> userScopes);
}
