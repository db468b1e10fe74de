/*
 * Serves a JSON-RPC 2.0 endpoint at /mcp for MCP clients. A POST is authenticated with a bearer
 * token, tied to an in-memory session keyed by the Mcp-Session-Id header, and then sent by method
 * name to the initialize, tools/list, tools/call or ping handlers. Tools come from the injected
 * tool provider. Listing hides tools whose discovered endpoint needs scopes the caller lacks, and
 * builds a JSON schema for each parameter, using reflection for arrays of class elements. A tool
 * call turns JSON arguments into plain CLR values and hands them, with the caller's user group and
 * scopes, to the provider. A failed login gets 401 plus a WWW-Authenticate header that points at
 * protected-resource metadata.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.Common;
using Obdenix.HUB.Public.Api.MCP.OAuth;
using Asp.Versioning;
using System.Linq;
using System.Collections.Concurrent;
using Serilog;

namespace Obdenix.HUB.Public.Api.Controllers;

[ApiController]
[Route("mcp")]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
public class McpController : ControllerBase
{
    private readonly IMcpServerToolProvider _toolProvider;
    private readonly IOAuthService _oauthService;
    /// <summary>
    /// Static, so one map is shared by every request and every controller instance. Requests that
    /// send the same session id read and write the same McpSession object.
    /// </summary>
    private static readonly ConcurrentDictionary<string, McpSession> _sessions = new();

    public McpController(IMcpServerToolProvider toolProvider, IOAuthService oauthService, ILogger<McpController> logger)
    {
        _toolProvider = toolProvider;
        _oauthService = oauthService;
    }

    /// <summary>
    /// Sets CORS headers on the current response that allow any origin. MCP-Protocol-Version is
    /// listed among the allowed headers so browser clients may send it.
    /// </summary>
    private void AddCorsHeaders(string allowedMethods = "GET, POST, OPTIONS")
    {
        Response.Headers["Access-Control-Allow-Origin"] = "*";
        Response.Headers["Access-Control-Allow-Methods"] = allowedMethods;
        Response.Headers["Access-Control-Allow-Headers"] = "Content-Type, Authorization, MCP-Protocol-Version";
    }

    /// <summary>
    /// Answers CORS preflight with 200 and no body, and needs no authentication.
    /// </summary>
    [HttpOptions]
    public IActionResult Options()
    {
        Log.Information("[MCP-AUTH] OPTIONS /mcp");
        AddCorsHeaders("GET, POST, OPTIONS");
        return Ok();
    }

    /// <summary>
    /// GET is refused with 405, but still carries CORS, protocol-version and Allow headers so a
    /// client probing with GET learns that only POST works. The log records only whether an
    /// Authorization header exists, never its value.
    /// </summary>
    [HttpGet]
    public IActionResult HandleMcpGetRequest()
    {
        Log.Information("[MCP-AUTH] GET /mcp (Authorization: {HasAuth})",
            string.IsNullOrEmpty(Request.Headers["Authorization"].FirstOrDefault()) ? "<none>" : "<present>");

        AddCorsHeaders("POST, OPTIONS");
        Response.Headers["MCP-Protocol-Version"] = "2025-06-18";
        Response.Headers["Allow"] = "POST, OPTIONS";

        return StatusCode(405); // Method Not Allowed
    }

    /// <summary>
    /// CORS headers are set before processing, so they are also present on the 401, 400 and 500
    /// responses that ProcessMcpRequest may return.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> HandleMcpRequest([FromBody] JsonElement request)
    {
        Log.Information("[MCP-AUTH] POST /mcp (Authorization: {HasAuth})",
            string.IsNullOrEmpty(Request.Headers["Authorization"].FirstOrDefault()) ? "<none>" : "<present>");

        AddCorsHeaders("POST, OPTIONS");
        return await ProcessMcpRequest(request, "POST");
    }

    /// <summary>
    /// Steps run in a fixed order: protocol header, authentication, Accept check, session binding,
    /// then dispatch. httpMethod is used only in log messages.
    /// </summary>
    private async Task<IActionResult> ProcessMcpRequest(JsonElement request, string httpMethod)
    {
        try
        {
            Response.Headers["MCP-Protocol-Version"] = "2025-06-18";

            // AuthenticateRequest has already written the WWW-Authenticate header on failure, so
            // this returns a bare 401 with no JSON-RPC body.
            var (userGroupId, scopes) = AuthenticateRequest();
            if (userGroupId == null)
                return Unauthorized();

            var acceptHeader = Request.Headers["Accept"].ToString();
            var contentTypeHeader = Request.Headers["Content-Type"].ToString();
            var requestBody = request.ToString();
            Log.Information("MCP {HttpMethod} Request - UserGroup: {UserGroupId}, Scopes: {Scopes}, Accept: {Accept}, Content-Type: {ContentType}, Body: {Body}",
                httpMethod, userGroupId, string.Join(", ", scopes), acceptHeader, contentTypeHeader, requestBody);

            if (!acceptHeader.Contains("application/json") && !acceptHeader.Contains("text/event-stream"))
            {
                Log.Warning("MCP {HttpMethod} rejected - missing Accept header: {Accept}", httpMethod, acceptHeader);
                return BadRequest(new { jsonrpc = "2.0", error = new { code = -32600, message = "Invalid request: missing required Accept header" } });
            }

            // The client's session id is reused as given. Without the header a new GUID is made,
            // and it is echoed in the response header so the client can send it next time.
            var sessionId = Request.Headers["Mcp-Session-Id"].FirstOrDefault() ?? Guid.NewGuid().ToString();
            // GetOrAdd creates a session only when the id is unknown. For an existing session the
            // next lines overwrite user group and scopes with this token's values, so the shared
            // object always holds the latest caller's identity.
            var session = _sessions.GetOrAdd(sessionId, _ => new McpSession
            {
                Id = sessionId,
                CreatedAt = DateTime.UtcNow,
                UserGroupId = userGroupId.Value,
                Scopes = scopes
            });

            session.LastActivity = DateTime.UtcNow;
            session.UserGroupId = userGroupId.Value;
            session.Scopes = scopes;
            Response.Headers["Mcp-Session-Id"] = sessionId;
            // A per-request copy for tools/list and tools/call, so those handlers read this
            // request's group and scopes even if a concurrent request with the same session id
            // overwrites the shared object. Initialize gets the shared session because it sets
            // IsInitialized on it.
            var requestSession = new McpSession
            {
                Id = sessionId,
                CreatedAt = session.CreatedAt,
                UserGroupId = userGroupId.Value,
                Scopes = scopes
            };

            // In JSON-RPC a message without an id is a notification and expects no reply.
            var hasId = request.TryGetProperty("id", out var idElement);
            var method = request.TryGetProperty("method", out var methodElement) ? methodElement.GetString() : null;

            Log.Debug("MCP {HttpMethod} - Session: {SessionId}, Method: {Method}, HasId: {HasId}", httpMethod, sessionId, method, hasId);

            // Every notification, known or not, is acknowledged with 202 and no body. The
            // initialized branch differs only by its debug log.
            if (!hasId && method != null)
            {
                if (method == "notifications/initialized")
                {
                    Log.Debug("MCP Initialized notification - Session: {SessionId}", sessionId);
                    return StatusCode(202);
                }
                return StatusCode(202);
            }

            // An unknown method returns HTTP 200 with JSON-RPC error -32601. For tools/call,
            // GetProperty throws KeyNotFoundException when params is missing, which the catch
            // below turns into a 500. A method value that is not a JSON string throws from
            // GetString and ends the same way.
            if (hasId && method != null)
            {
                var id = idElement;
                object response = method switch
                {
                    "initialize" => HandleInitialize(id, request, session),
                    "tools/list" => await HandleListTools(id, requestSession),
                    "tools/call" => await HandleToolCall(id, request.GetProperty("params"), requestSession),
                    "ping" => HandlePing(id),
                    _ => new { jsonrpc = "2.0", id, error = new { code = -32601, message = "Method not found" } }
                };
                return Ok(response);
            }

            // Reached when method is missing, with or without an id. A body that is not a JSON
            // object makes TryGetProperty throw, so that case gives a 500 instead.
            return BadRequest(new { jsonrpc = "2.0", error = new { code = -32600, message = "Invalid request" } });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error handling MCP request");
            // The reply carries a null id and the exception message in data, whatever the
            // request's id was.
            return StatusCode(500, new { jsonrpc = "2.0", id = (object?)null, error = new { code = -32603, message = "Internal error", data = ex.Message } });
        }
    }

    /// <summary>
    /// clientInfo is read only for the log; a missing params or clientInfo object logs "Unknown"
    /// for both fields. The reply declares tool support with listChanged false and a fixed server
    /// name and version.
    /// </summary>
    private object HandleInitialize(object id, JsonElement request, McpSession session)
    {
        var clientInfo = request.TryGetProperty("params", out var paramsEl) && paramsEl.TryGetProperty("clientInfo", out var caps)
            ? new { name = caps.TryGetProperty("name", out var n) ? n.GetString() : "Unknown", version = caps.TryGetProperty("version", out var v) ? v.GetString() : "Unknown" }
            : null;

        session.IsInitialized = true;
        Log.Information("MCP Initialize - Session: {SessionId}, Client: {ClientName} {ClientVersion}", session.Id, clientInfo?.name ?? "Unknown", clientInfo?.version ?? "Unknown");

        return new
        {
            jsonrpc = "2.0",
            id,
            result = new
            {
                protocolVersion = "2025-06-18",
                capabilities = new { tools = new { listChanged = false } },
                serverInfo = new { name = "Obdenix Hub API", version = "1.0.0" }
            }
        };
    }

    /// <summary>
    /// A tool is hidden only when endpoint discovery has an entry with the tool's name, that entry
    /// lists required scopes, and the caller lacks at least one of them. Example: required
    /// ["read","write"], caller ["read"]: hidden, and the log names "write". Tools with no
    /// discovery entry are always listed.
    /// </summary>
    private async Task<object> HandleListTools(object id, McpSession session)
    {
        var dynamicTools = _toolProvider.GetTools();
        var endpoints = EndpointDiscovery.GetEndpoints();

        var allTools = dynamicTools
            .Where(tool =>
            {
                if (endpoints.TryGetValue(tool.Name, out var endpointInfo) && endpointInfo.RequiredScopes.Count > 0)
                {
                    var hasAllScopes = endpointInfo.RequiredScopes.All(requiredScope =>
                        session.Scopes.Contains(requiredScope));

                    if (!hasAllScopes)
                    {
                        Log.Debug("Tool {ToolName} filtered out - user missing required scopes: {RequiredScopes}",
                            tool.Name, string.Join(", ", endpointInfo.RequiredScopes.Except(session.Scopes)));
                        return false;
                    }
                }
                return true;
            })
            .Select(tool => new
            {
                name = tool.Name,
                description = tool.Description,
                inputSchema = new
                {
                    type = "object",
                    properties = tool.Parameters.ToDictionary(
                        p => p.Name,
                        p => GeneratePropertySchema(p)
                    ),
                    required = tool.Parameters.Where(p => p.Required).Select(p => p.Name).ToArray()
                },
                annotations = tool.Annotations
            });

        // allTools is a deferred LINQ query. Count() runs the filter and schema building once
        // here, and serialization runs them again, so the filter's debug messages appear twice per
        // list request.
        Log.Debug("MCP ListTools - Found {TotalCount} total tools, {AccessibleCount} accessible to user with scopes: {Scopes}",
            dynamicTools.Count(), allTools.Count(), string.Join(", ", session.Scopes));

        return new { jsonrpc = "2.0", id, result = new { tools = allTools } };
    }

    /// <summary>
    /// A missing params.name throws from GetProperty and becomes a 500. Argument values are
    /// converted by JSON kind: 3 becomes int 3, while 3.5 or 5000000000 (too big for Int32) become
    /// double. Objects and arrays are passed on as their raw JSON text. A repeated key keeps its
    /// last value because the indexer overwrites.
    /// </summary>
    private async Task<object> HandleToolCall(object id, JsonElement paramsElement, McpSession session)
    {
        var toolName = paramsElement.GetProperty("name").GetString()!;
        var arguments = new Dictionary<string, object?>();

        if (paramsElement.TryGetProperty("arguments", out var args))
        {
            foreach (var prop in args.EnumerateObject())
            {
                arguments[prop.Name] = prop.Value.ValueKind switch
                {
                    JsonValueKind.String => prop.Value.GetString(),
                    JsonValueKind.Number => prop.Value.TryGetInt32(out var i) ? (object)i : prop.Value.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Null => null,
                    _ => prop.Value.GetRawText()
                };
            }
        }

        Log.Information("MCP ToolCall - Tool: {ToolName}, Args: {Arguments}, UserScopes: {Scopes}",
            toolName, System.Text.Json.JsonSerializer.Serialize(arguments), string.Join(", ", session.Scopes));

        // Passes the per-request user group and scopes along with the tool name and converted
        // arguments. This method does no scope check of its own.
        var result = await _toolProvider.ExecuteToolAsync(toolName, arguments, session.UserGroupId, session.Scopes);

        // McpBinaryContent becomes an image item with its base64 data and MIME type. Anything else
        // becomes text via ToString, and a null result becomes the text "No result". The content
        // array always holds exactly one item.
        object content = result is McpBinaryContent binaryContent
            ? new { type = "image", data = binaryContent.Base64Data, mimeType = binaryContent.MimeType }
            : new { type = "text", text = result?.ToString() ?? "No result" };

        return new { jsonrpc = "2.0", id, result = new { content = new[] { content } } };
    }

    /// <summary>
    /// Replies with an empty result object, as the JSON-RPC ping reply expects.
    /// </summary>
    private object HandlePing(object id)
    {
        Log.Debug("MCP Ping request - Server is alive");
        return new { jsonrpc = "2.0", id, result = new { } };
    }

    /// <summary>
    /// Scalar types pass through with their description, and "object" gets no properties. An
    /// "array" defaults to string items. It gets an object item schema only when a discovered
    /// endpoint parameter has the same camel-cased name and a CLR type that is an array or
    /// List&lt;T&gt; of a non-string class.
    /// </summary>
    private object GeneratePropertySchema(McpServerToolParameterDefinition parameter)
    {
        if (parameter.Type != "array" && parameter.Type != "object")
        {
            return new
            {
                type = parameter.Type,
                description = parameter.Description
            };
        }

        if (parameter.Type == "array")
        {
            var defaultSchema = new
            {
                type = "array",
                description = parameter.Description,
                items = new { type = "string" }
            };

            if (string.IsNullOrEmpty(parameter.Name))
                return defaultSchema;

            // Check if we have detailed information for this parameter
            var endpoints = EndpointDiscovery.GetEndpoints();
            // The match is by name alone across all endpoints. The first endpoint in enumeration
            // order with a parameter of that name supplies the CLR type, even if it belongs to a
            // different tool.
            var endpointMatch = endpoints.Values.FirstOrDefault(e =>
                e.Parameters != null && e.Parameters.Any(p =>
                    p.Name != null && ToCamelCase(p.Name) == parameter.Name));

            if (endpointMatch != null)
            {
                var paramInfo = endpointMatch.Parameters!.FirstOrDefault(p =>
                    p.Name != null && ToCamelCase(p.Name) == parameter.Name);

                if (paramInfo != null)
                {
                    var arrayElementType = GetArrayElementType(paramInfo.Type);
                    if (arrayElementType != null && arrayElementType.IsClass && arrayElementType != typeof(string))
                    {
                        var itemProperties = new Dictionary<string, object>();
                        var requiredProperties = new List<string>();

                        // Each public property of the element type becomes an item property. It is
                        // marked required only when its McpParameterAttribute has IsRequired true,
                        // and without the attribute the description falls back to "Parameter: "
                        // plus the property name.
                        foreach (var prop in arrayElementType.GetProperties())
                        {
                            var attr = prop.GetCustomAttribute<McpParameterAttribute>();
                            var propName = ToCamelCase(prop.Name);

                            if (!string.IsNullOrEmpty(propName))
                            {
                                itemProperties[propName] = new
                                {
                                    type = GetSimpleTypeString(prop.PropertyType),
                                    description = attr?.Description ?? $"Parameter: {prop.Name}"
                                };

                                if (attr?.IsRequired == true)
                                {
                                    requiredProperties.Add(propName);
                                }
                            }
                        }

                        return new
                        {
                            type = "array",
                            description = parameter.Description,
                            items = new
                            {
                                type = "object",
                                properties = itemProperties,
                                required = requiredProperties.ToArray()
                            }
                        };
                    }
                }
            }

            return defaultSchema;
        }

        return new
        {
            type = "object",
            description = parameter.Description
        };
    }

    /// <summary>
    /// Only real arrays and exactly List&lt;T&gt; are recognized. Other collections such as
    /// IEnumerable&lt;T&gt; return null, so the caller keeps the string-items default.
    /// </summary>
    private static Type? GetArrayElementType(Type type)
    {
        if (type.IsArray)
        {
            return type.GetElementType();
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return type.GetGenericArguments()[0];
        }

        return null;
    }

    /// <summary>
    /// Nullable wrappers are removed first, so int? maps through Int32 to "number". Any type not
    /// listed, such as DateTime or a nested class, maps to "string".
    /// </summary>
    private static string GetSimpleTypeString(Type type)
    {
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            type = Nullable.GetUnderlyingType(type)!;
        }

        return type.Name switch
        {
            "Int32" => "number",
            "Int64" => "number",
            "Double" => "number",
            "Decimal" => "number",
            "String" => "string",
            "Boolean" => "boolean",
            _ => "string"
        };
    }

    /// <summary>
    /// Lowers only the first character: "UserId" becomes "userId", "ID" becomes "iD". Null, empty
    /// or already-lowercase input comes back unchanged.
    /// </summary>
    private static string ToCamelCase(string input)
    {
        if (string.IsNullOrEmpty(input) || char.IsLower(input[0]))
            return input;

        return char.ToLower(input[0]) + input.Substring(1);
    }

    /// <summary>
    /// The "Bearer " prefix check is case-sensitive, so "bearer abc" counts as missing. Both
    /// failure paths add the WWW-Authenticate header and return a null group. Scopes are read only
    /// after the token validates.
    /// </summary>
    private (int? userGroupId, List<string> scopes) AuthenticateRequest()
    {
        var authHeader = Request.Headers["Authorization"].FirstOrDefault();
        if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Bearer "))
        {
            AddWwwAuthenticateHeader();
            return (null, new List<string>());
        }

        var token = authHeader.Substring("Bearer ".Length);
        var userGroupId = _oauthService.ValidateAccessToken(token);

        if (!userGroupId.HasValue)
        {
            AddWwwAuthenticateHeader();
            return (null, new List<string>());
        }

        var scopes = _oauthService.GetScopesFromAccessToken(token);

        return (userGroupId, scopes);
    }

    /// <summary>
    /// Builds a challenge with realm "mcp" and a resource_metadata value made from the request's
    /// scheme and host plus the well-known protected-resource path. Without requiredScopes, scope
    /// lists every entry of Scopes.AllScopes separated by spaces, and is left out only when that
    /// join is empty. error and error_description are added only when given.
    /// </summary>
    private void AddWwwAuthenticateHeader(string? error = null, string? errorDescription = null, string? requiredScopes = null)
    {
        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var resourceMetadataUrl = $"{baseUrl}/.well-known/oauth-protected-resource";

        var parts = new List<string> { $"Bearer realm=\"mcp\"" };
        parts.Add($"resource_metadata=\"{resourceMetadataUrl}\"");

        var scope = requiredScopes ?? string.Join(" ", Scopes.AllScopes);
        if (!string.IsNullOrEmpty(scope))
        {
            parts.Add($"scope=\"{scope}\"");
        }

        if (!string.IsNullOrEmpty(error))
        {
            parts.Add($"error=\"{error}\"");
        }

        if (!string.IsNullOrEmpty(errorDescription))
        {
            parts.Add($"error_description=\"{errorDescription}\"");
        }

        Response.Headers["WWW-Authenticate"] = string.Join(", ", parts);
    }

    /// <summary>
    /// Answers 403 with an insufficient_scope challenge and a JSON-RPC error whose data lists
    /// requiredScopes split on single spaces, so "a b" becomes ["a","b"].
    /// </summary>
    private IActionResult InsufficientScope(object id, string requiredScopes, string description)
    {
        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var resourceMetadataUrl = $"{baseUrl}/.well-known/oauth-protected-resource";

        Response.Headers["WWW-Authenticate"] =
            $"Bearer realm=\"mcp\", " +
            $"error=\"insufficient_scope\", " +
            $"scope=\"{requiredScopes}\", " +
            $"resource_metadata=\"{resourceMetadataUrl}\", " +
            $"error_description=\"{description}\"";

        return StatusCode(403, new
        {
            jsonrpc = "2.0",
            id,
            error = new
            {
                code = -32603,
                message = "Insufficient scope",
                data = new { scopes = requiredScopes.Split(' '), message = description }
            }
        });
    }
}
