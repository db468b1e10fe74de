/*
 * Exposes controller action methods marked with McpEndpointAttribute as MCP tools. A reflection
 * scan of loaded assemblies runs once, from the provider's static constructor. It records each
 * marked method in a shared static dictionary keyed by tool name, together with its flattened
 * parameter list, the scopes derived from its authorization policies, and its annotations.
 * GetTools turns those records into tool definitions. ExecuteToolAsync looks a tool up, checks the
 * caller's scopes, resolves the controller from a fresh DI scope, binds arguments from the
 * incoming name/value dictionary, invokes and awaits the method, and returns JSON text, plain text
 * or base64 binary content. Failures inside ExecuteToolAsync are logged and returned as strings
 * beginning "Error:" rather than thrown.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.Common;
using Obdenix.HUB.Web.Common.DTO;
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;

namespace Obdenix.HUB.Public.Api
{
    /// <summary>
    /// Keeps no per-call state of its own: everything about the endpoints comes from
    /// EndpointDiscovery's static registry, and each execution builds its own DI scope.
    /// </summary>
    public class AutoEndpointToolProvider : IMcpServerToolProvider
    {
        /// <summary>
        /// Root provider, used only to open one scope per tool execution.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<AutoEndpointToolProvider> _logger;

        /// <summary>
        /// The static constructor runs before the first instance is created or a static member is
        /// used, so the registry is filled before GetTools or ExecuteToolAsync read it.
        /// </summary>
        static AutoEndpointToolProvider()
        {
            // Automatic Discovery beim Start
            EndpointDiscovery.Initialize();
        }
        public AutoEndpointToolProvider(
            IServiceProvider serviceProvider,
            ILogger<AutoEndpointToolProvider> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }
        
        
        /// <summary>
        /// This is an iterator, so the registry is read when the result is enumerated, not when the
        /// method is called. Tools come out in the dictionary's enumeration order.
        /// </summary>
        public IEnumerable<McpServerToolDefinition> GetTools()
        {
            var endpoints = EndpointDiscovery.GetEndpoints();
            
            foreach (var endpoint in endpoints.Values)
            {
                // Names were already camel-cased during discovery. Each CLR type is reduced to an
                // MCP type string: for example int? becomes "number" and List<string> becomes
                // "array".
                var parameters = endpoint.Parameters.Select(p => new McpServerToolParameterDefinition
                {
                    Name = p.Name,
                    Description = p.Description,
                    Required = p.IsRequired,
                    Type = GetMcpParameterType(p.Type)
                }).ToArray();
                
                yield return new McpServerToolDefinition
                {
                    Name = endpoint.ToolName,
                    Description = endpoint.Description,
                    Parameters = parameters,
                    Annotations = endpoint.Annotations.ToAnnotationDefinitions()
                };
            }
        }

        /// <summary>
        /// The returned object is one of three things: an "Error: ..." string, a text or JSON
        /// string, or an McpBinaryContent. userGroupId becomes the caller's only claim inside
        /// ExecuteEndpoint.
        /// </summary>
        public async Task<object> ExecuteToolAsync(string toolName, Dictionary<string, object> parameters, int userGroupId, List<string> userScopes)
        {
            try
            {
                var endpoints = EndpointDiscovery.GetEndpoints();
                
                // Uses the dictionary's default comparer, so tool names must match exactly,
                // including case.
                if (!endpoints.TryGetValue(toolName, out var endpoint))
                {
                    return "Error: Tool '" + toolName + "' not found";
                }
                // Scope validation
                if (endpoint.RequiredScopes.Count > 0)
                {
                    // Except is a set difference using ordinal string equality, so scope matching
                    // is case-sensitive. Example: required [read:lists, write:lists] and user
                    // [read:lists] leave missing = [write:lists]. Endpoints with no mapped policy
                    // have an empty list and skip this check entirely.
                    var missingScopes = endpoint.RequiredScopes.Except(userScopes).ToList();
                    if (missingScopes.Count > 0)
                    {
                        _logger.LogWarning(
                            "Scope validation failed for tool {ToolName}. Required: {RequiredScopes}, User has: {UserScopes}, Missing: {MissingScopes}",
                            toolName, string.Join(", ", endpoint.RequiredScopes), string.Join(", ", userScopes), string.Join(", ", missingScopes));

                        // A permission failure is reported as a return value. The controller is
                        // never resolved or invoked in that case.
                        return "Error: Insufficient permissions. Missing required scopes: " + string.Join(", ", missingScopes);
                    }
                }
                
                _logger.LogInformation("Executing auto-discovered tool {ToolName} for UserGroup {UserGroupId} with scopes {Scopes}",
                    toolName, userGroupId, string.Join(", ", userScopes));
                
                // The await happens inside the try, so faults from the awaited task are also
                // caught and turned into an error string.
                return await ExecuteEndpoint(endpoint, parameters, userGroupId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing tool {ToolName}", toolName);
                // Only the exception message reaches the MCP caller; the full exception goes to
                // the log.
                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// The scope is disposed only after the result has been awaited and converted. Scoped
        /// services used by the action therefore stay alive for the whole call. GetRequiredService
        /// throws if ControllerType is not registered in DI.
        /// </summary>
        private async Task<object> ExecuteEndpoint(EndpointInfo endpoint, Dictionary<string, object> parameters, int userGroupId)
        {
            // Create Scope for request isolation
            using var scope = _serviceProvider.CreateScope();
            
            // Controller aus Scope holen (wird als DI-Service registriert)
            var controller = scope.ServiceProvider.GetRequiredService(endpoint.ControllerType);
            
            // CRITICAL: Inject UserGroupId into HttpContext for [Authorize] attributes
            var httpContextAccessor = scope.ServiceProvider.GetService<IHttpContextAccessor>();
            // The user is replaced only when an ambient HttpContext exists. Without one, the
            // controller runs with no ControllerContext and no injected user.
            if (httpContextAccessor?.HttpContext != null)
            {
                // Create identity with UserGroupId claim
                var claims = new List<Claim>
                {
                    new("UserGroupId", userGroupId.ToString())
                };
                // A non-empty authentication type makes IsAuthenticated true, so [Authorize]
                // checks on the controller see an authenticated user whose only claim is
                // UserGroupId. Any claims the incoming principal had are dropped from
                // HttpContext.User.
                var identity = new ClaimsIdentity(claims, "Bearer");
                var principal = new ClaimsPrincipal(identity);
                
                // Set user in HttpContext
                httpContextAccessor.HttpContext.User = principal;
                
                // Set ControllerContext on the controller
                if (controller is ControllerBase controllerBase)
                {
                    // Only HttpContext is set. Route data and the action descriptor stay at their
                    // defaults, while the controller's User and Request properties read through
                    // this context.
                    controllerBase.ControllerContext = new ControllerContext
                    {
                        HttpContext = httpContextAccessor.HttpContext
                    };
                }
            }
            
            // Methoden-Parameter vorbereiten
            var methodParams = endpoint.Method.GetParameters();
            // Each slot is filled by the first rule that matches, in this order: FromServices,
            // CancellationToken, FromHeader, class type, scalar. The first three rules are the
            // same exclusions IsBindableMcpParameter applies, so parameters hidden from the tool
            // schema are exactly the ones filled here without input.
            var args = new object[methodParams.Length];

            for (int i = 0; i < methodParams.Length; i++)
            {
                var param = methodParams[i];
   
                // DI Services - resolve from current request scope
                if (param.GetCustomAttribute<FromServicesAttribute>() != null)
                {
                    // GetService returns null for an unregistered type instead of throwing.
                    args[i] = scope.ServiceProvider.GetService(param.ParameterType);
                    continue;
                }
    
                // CancellationToken
                if (param.ParameterType == typeof(CancellationToken))
                {
                    // The action gets a token that never signals, so it runs to completion
                    // regardless of the MCP caller.
                    args[i] = CancellationToken.None;
                    continue;
                }
    
                // HttpHeaders (Accept, etc.) - diese sind für MCP nicht relevant, überspringen
                if (param.GetCustomAttribute<FromHeaderAttribute>() != null)
                {
                    // Header parameters are not advertised as tool inputs. They receive their
                    // declared default, otherwise the type's zero value or null.
                    args[i] = param.HasDefaultValue ? param.DefaultValue : 
                              param.ParameterType.IsValueType ? Activator.CreateInstance(param.ParameterType) : null;
                    continue;
                }

    
                // Complex Objects (Request Objects)
                if (param.ParameterType.IsClass && param.ParameterType != typeof(string))
                {
                    // Any class parameter other than string, such as a body or query DTO, is built
                    // from the same flat dictionary. This mirrors how ExtractParameters flattens
                    // that DTO's properties into top-level tool parameters.
                    args[i] = CreateRequestObject(param.ParameterType, parameters);
                    continue;
                }
    
                // Scalar Parameters
                args[i] = ResolveScalarParameter(param, parameters);
            }
            
            // Controller-Methode aufrufen (mit Request-Scoped Controller)
            var result = endpoint.Method.Invoke(controller, args);
            
            // Async-Ergebnisse abwarten
            if (result is Task task)
            {
                // Any exception from the action surfaces here and propagates up to
                // ExecuteToolAsync.
                await task;
                // T is unknown at compile time, so Result is read by reflection. If the task type
                // has no Result property, result becomes null.
                var resultProperty = task.GetType().GetProperty("Result");
                result = resultProperty?.GetValue(task);
            }
            
            // Binary output: extract base64 from ResponseResult
            if (!string.IsNullOrEmpty(endpoint.OutputMimeType))
            {
                // Chosen only when the attribute declared an output MIME type; otherwise the
                // result is rendered as text.
                return ExtractBinaryContent(result, endpoint.OutputMimeType);
            }
            
            return ConvertToString(result);
        }

        /// <summary>
        /// Unwraps an ObjectResult (including OkObjectResult) and then a ResponseResult to reach
        /// the payload. Errors on the ResponseResult are returned as one string joined with "; ". A
        /// non-empty string payload is used as the base64 data directly, and a byte[] is encoded:
        /// bytes {1,2,3} become "AQID".
        /// </summary>
        private object ExtractBinaryContent(object result, string mimeType)
        {
            // Unwrap ObjectResult → ResponseResult
            var inner = result is ObjectResult objectResult ? objectResult.Value : result;
            
            if (inner is ResponseResult rr)
            {
                if (rr.HasErrors)
                    return string.Join("; ", rr.Errors);
                inner = rr.GetDataValue();
            }
            
            if (inner is string base64 && !string.IsNullOrEmpty(base64))
            {
                return new McpBinaryContent { Base64Data = base64, MimeType = mimeType };
            }
            
            if (inner is byte[] bytes)
            {
                return new McpBinaryContent { Base64Data = Convert.ToBase64String(bytes), MimeType = mimeType };
            }
            
            // The fallback converts the original result rather than the unwrapped payload, so text
            // output keeps the wrapper's shape. An empty string payload also ends up here.
            return ConvertToString(result);
        }
        
        /// <summary>
        /// Builds a case-insensitive copy of the arguments on every call, so the parameter "userId"
        /// matches a key "UserId". Two keys that differ only in case, such as "id" and "Id", make
        /// the Dictionary constructor throw ArgumentException, which ExecuteToolAsync turns into an
        /// error string.
        /// </summary>
        private object ResolveScalarParameter(ParameterInfo param, Dictionary<string, object> parameters)
        {
            var ci = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
            if (param.Name != null && ci.TryGetValue(param.Name, out var value) && value != null)
            {
                var converted = ConvertValue(value, param.ParameterType);
                if (converted != null) return converted;
            }
            // A missing key, a null value or a failed conversion all end here: value types get
            // their zero value (int gives 0, bool gives false) and reference types get null.
            return param.ParameterType.IsValueType ? Activator.CreateInstance(param.ParameterType) : null;
        }
        
        /// <summary>
        /// Needs a public parameterless constructor on requestType. Every public property whose
        /// name matches a key, ignoring case, is assigned. Properties with no matching key keep
        /// whatever the constructor set, and a key whose value fails conversion passes null to the
        /// setter.
        /// </summary>
        private object CreateRequestObject(Type requestType, Dictionary<string, object> parameters)
        {
            var requestObject = Activator.CreateInstance(requestType);
            var properties = requestType.GetProperties();
            var ci = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);

            foreach (var property in properties)
            {
                if (ci.TryGetValue(property.Name, out var value))
                {
                    var convertedValue = ConvertValue(value, property.PropertyType);
                    property.SetValue(requestObject, convertedValue);
                }
            }

            return requestObject;
        }
        
        /// <summary>
        /// Tries the conversions in a fixed order and returns null for null input or any failure.
        /// The order is: unwrap Nullable&lt;T&gt;, deserialize a JsonElement, wrap a value as
        /// JsonElement for an object target, parse a JSON string into Dictionary&lt;string,
        /// object&gt;, ToString for a string target, parse a JSON string for other non-primitive
        /// targets, then Convert.ChangeType. ChangeType rounds to nearest even, so double 2.5 to
        /// int gives 2 and 3.7 gives 4.
        /// </summary>
        private object ConvertValue(object value, Type targetType)
        {
            if (value == null) return null;
            
            try
            {
                // Handle nullable types
                if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // An empty string for a nullable target means "no value": "" for int? returns
                    // null instead of failing to parse.
                    if (value.ToString() == "") return null;
                    targetType = Nullable.GetUnderlyingType(targetType);
                }
                
                // Handle JSON string conversion for complex types
                if (value is JsonElement jsonElement)
                {
                    // A JSON null yields null. For an object target the element is handed over
                    // untouched, so the action receives the raw JSON.
                    if (jsonElement.ValueKind == JsonValueKind.Null) return null;
                    if (targetType == typeof(object)) return jsonElement;
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Deserialization follows strict number handling. A JsonElement holding 5
                    // becomes int 5, but one holding the string "5" throws JsonException; the
                    // outer catch logs it and returns null.
                    return JsonSerializer.Deserialize(jsonElement.GetRawText(), targetType, options);
                }
                
                // Handle conversions to object type: wrap the value as a JsonElement
                if (targetType == typeof(object))
                {
                    // Both branches produce a JSON text from the value, so the resulting element
                    // reflects the .NET type. "abc" becomes a String element and 42 a Number
                    // element; a string's content is never parsed as JSON.
                    var json = value is string str  
                        ? JsonSerializer.Serialize(str) 
                        : JsonSerializer.Serialize(value);
                
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    return JsonSerializer.Deserialize<JsonElement>(json, options);
                }

                // Handle Dictionary<string, object> - special case for JSON string conversion
                if (targetType == typeof(Dictionary<string, object>))
                {
                    // Values that are not strings skip this branch and continue down the chain.
                    if (value is string jsonString)
                    {
                        try
                        {
                            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                            return JsonSerializer.Deserialize<Dictionary<string, object>>(jsonString, options);
                        }
                        catch (JsonException ex)
                        {
                            // A malformed JSON string gives null after a warning, so the
                            // dictionary parameter or property becomes null.
                            _logger.LogWarning(ex, "Failed to parse JSON string {JsonString} to Dictionary", jsonString);
                            return null;
                        }
                    }
                }

                // Handle string conversion
                if (targetType == typeof(string))
                {
                    // Any value is accepted here: 42 becomes "42" and true becomes "True".
                    return value.ToString();
                }
                
                // Handle JSON string to complex object conversion
                if (value is string stringValue && !targetType.IsPrimitive && targetType != typeof(string))
                {
                    try
                    {
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        // This covers targets such as decimal and collections: "2.5" into decimal
                        // gives 2.5, and "[1,2]" into List<int> gives two items. If parsing fails,
                        // execution falls through to Convert.ChangeType. An object already of the
                        // target type passes through ChangeType unchanged.
                        return JsonSerializer.Deserialize(stringValue, targetType, options);
                    }
                    catch (JsonException)
                    {
                        // If JSON deserialization fails, try other conversions
                    }
                }
                
                // Handle regular conversions
                return Convert.ChangeType(value, targetType);
            }
            catch (Exception ex)
            {
                // Every failure in the chain ends here, including overflow: long 3000000000 into
                // int throws OverflowException and yields null.
                _logger.LogWarning(ex, "Failed to convert value {Value} to type {Type}", value, targetType);
                return null;
            }
        }

        /// <summary>
        /// ActionResult&lt;ResponseResult&gt; is checked first. An Ok result gives indented JSON of
        /// its value, a ContentResult gives its raw content, and otherwise the directly returned
        /// Value is serialized. Bare Ok and Content results follow, and anything else, including
        /// other ActionResult&lt;T&gt; types, is serialized as a whole object.
        /// </summary>
        private string ConvertToString(object? result)
        {
            // Unwrap ActionResult<ResponseResult> → ResponseResult
            if (result is ActionResult<ResponseResult> actionResult)
            {
                if (actionResult.Result is OkObjectResult okResult)
                    return JsonSerializer.Serialize(okResult.Value, new JsonSerializerOptions { WriteIndented = true });
                if (actionResult.Result is ContentResult contentResult)
                    return contentResult.Content ?? string.Empty;
                // Value is set when an action returned a ResponseResult directly through the
                // implicit conversion to ActionResult<T>.
                if (actionResult.Value != null)
                    return JsonSerializer.Serialize(actionResult.Value, new JsonSerializerOptions { WriteIndented = true });
            }
            
            if (result is OkObjectResult okObj)
                return JsonSerializer.Serialize(okObj.Value, new JsonSerializerOptions { WriteIndented = true });
            
            if (result is ContentResult content)
                return content.Content ?? string.Empty;
            
            // A null result serializes to the text "null".
            return JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });
        }
        

        private static string ToCamelCase(string input)
        {
            if (string.IsNullOrEmpty(input) || char.IsLower(input[0]))
                return input;
            
            return char.ToLower(input[0]) + input.Substring(1);
        }
        
        /// <summary>
        /// Nullable types are unwrapped first. Arrays and List&lt;T&gt; map to "array"; Int32,
        /// String and Boolean map to "number", "string" and "boolean"; other classes map to
        /// "object". Any other value type, including long, double, decimal, enums and Guid, maps to
        /// "string". Example: long? unwraps to Int64 and gives "string".
        /// </summary>
        private static string GetMcpParameterType(Type type)
        {
            // Handle nullable types
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = Nullable.GetUnderlyingType(type);
            }
            
            // Handle Lists, Arrays, and Enumerable types
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return "array";
            }
            
            return type.Name switch
            {
                nameof(Int32) => "number",
                nameof(String) => "string",
                nameof(Boolean) => "boolean",
                _ => type.IsClass && type != typeof(string) ? "object" : "string"
            };
        }
    }
    
    /// <summary>
    /// Service für automatische Discovery von MCP-Endpoints
    /// </summary>
    public class EndpointDiscovery
    {
        /// <summary>
        /// Process-wide registry shared by every provider instance, keyed by ToolName with ordinal
        /// comparison. Assigning through the indexer means a later method with the same ToolName
        /// replaces an earlier one without error.
        /// </summary>
        private static readonly ConcurrentDictionary<string, EndpointInfo> _endpoints = new();
        /// <summary>
        /// Set only after a full scan, so later Initialize calls skip rescanning. Assemblies loaded
        /// after that point are never scanned.
        /// </summary>
        private static bool _isInitialized = false;
        
        /// <summary>
        /// Called from AutoEndpointToolProvider's static constructor.
        /// </summary>
        public static void Initialize()
        {
            if (_isInitialized)
                return;
                
            DiscoverEndpoints();
            _isInitialized = true;
        }
        
        private static void DiscoverEndpoints()
        {
            // Only assemblies already loaded into the AppDomain at this moment are considered,
            // filtered by a fixed name prefix compared case-insensitively.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a =>
                {
                    var name = a.GetName().Name ?? string.Empty;
                    return name.StartsWith("Obdenix", StringComparison.OrdinalIgnoreCase);
                })
                .ToArray();
            
            foreach (var assembly in assemblies)
            {
                // Robust type loading for mixed TargetFrameworks
                Type[] types;
                try
                {
                    // ReflectionTypeLoadException carries the types that did load, with null
                    // entries for the rest; the null entries are dropped.
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // If some types fail to load due to missing references,
                    // just load the ones that work.
                    types = ex.Types.Where(t => t != null).Cast<Type>().ToArray();
                }

                // Concrete subclasses of ControllerBase at any depth. ControllerBase itself is
                // excluded because IsSubclassOf is false for the type itself.
                var controllerTypes = types
                    .Where(t => t != null && !t.IsAbstract && t.IsSubclassOf(typeof(ControllerBase)));
                
                foreach (var controllerType in controllerTypes)
                {
                    // Includes inherited public methods, so a marked method inherited by two
                    // controllers registers twice under one tool name, and the last one scanned
                    // wins.
                    var methods = controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .Where(m => m.GetCustomAttribute<McpEndpointAttribute>() != null);
                    
                    foreach (var method in methods)
                    {
                        // Non-null because of the filter above.
                        var mcpAttr = method.GetCustomAttribute<McpEndpointAttribute>()!;
                        var parameters = ExtractParameters(method);
                        var requestType = GetRequestType(method);
                        var requiredScopes = ExtractRequiredScopes(method);
                        
                        // ReflectedType of these methods is controllerType, which
                        // ExtractRequiredScopes relies on when it reads controller-level
                        // attributes.
                        _endpoints[mcpAttr.ToolName] = new EndpointInfo
                        {
                            ToolName = mcpAttr.ToolName,
                            Description = mcpAttr.Description,
                            Method = method,
                            ControllerType = controllerType,
                            Parameters = parameters,
                            RequestType = requestType,
                            RequiredScopes = requiredScopes,
                            Annotations = new McpAnnotationInfo { IsReadOnly = mcpAttr.IsReadonly },
                            OutputMimeType = mcpAttr.OutputMimeType
                        };
                    }
                }
            }
        }
        
        /// <summary>
        /// Excludes exactly the parameters ExecuteEndpoint fills without caller input, so they
        /// never appear in the tool schema.
        /// </summary>
        private static bool IsBindableMcpParameter(ParameterInfo param)
        {
            // DI services — resolved via scope.ServiceProvider
            if (param.GetCustomAttribute<FromServicesAttribute>() != null)
                return false;

            // HTTP-layer artifacts — not relevant for MCP
            if (param.GetCustomAttribute<FromHeaderAttribute>() != null)
                return false;

            // CancellationToken — injected as CancellationToken.None at invocation time
            if (param.ParameterType == typeof(CancellationToken))
                return false;

            return true;
        }
        
        /// <summary>
        /// Flattens each class-typed parameter into its public properties and keeps scalar
        /// parameters as they are, camel-casing every name. Example: Create(ListRequest req, int
        /// id) with properties Name and Tags gives name (required by the Name rule), tags, and id
        /// (required because it has no default). Properties sharing a name across two DTOs produce
        /// duplicate entries.
        /// </summary>
        private static List<McpParameterInfo> ExtractParameters(MethodInfo method)
        {
            var parameters = new List<McpParameterInfo>();
            var methodParams = method.GetParameters();
            
            foreach (var param in methodParams)
            {
                // Apply filtering before extraction
                if (!IsBindableMcpParameter(param))
                {
                    continue;
                }
                
                // Wenn Parameter ein komplexes Objekt ist, extrahiere dessen Properties
                if (param.ParameterType.IsClass && param.ParameterType != typeof(string))
                {
                    var properties = param.ParameterType.GetProperties();
                    foreach (var prop in properties)
                    {
                        var mcpParamAttr = prop.GetCustomAttribute<McpParameterAttribute>();
                        // An McpParameterAttribute's IsRequired wins when the attribute is
                        // present; otherwise IsPropertyRequired decides.
                        var isRequired = mcpParamAttr?.IsRequired
                                         ?? IsPropertyRequired(prop);
                        
                        parameters.Add(new McpParameterInfo
                        {
                            Name = ToCamelCase(prop.Name),
                            Description = mcpParamAttr?.Description ?? $"Parameter: {prop.Name}",
                            Type = prop.PropertyType,
                            IsRequired = isRequired,
                            DefaultValue = GetDefaultValue(prop)
                        });
                    }
                }
                else
                {
                    // Direkter Parameter
                    var mcpParamAttr = param.GetCustomAttribute<McpParameterAttribute>();
                    // Required unless the attribute says otherwise or the C# parameter has a
                    // default. DefaultValue records the type's zero value, or null for reference
                    // types.
                    parameters.Add(new McpParameterInfo
                    {
                        Name = ToCamelCase(param.Name ?? string.Empty),
                        Description = mcpParamAttr?.Description ?? $"Parameter: {param.Name}",
                        Type = param.ParameterType,
                        IsRequired = mcpParamAttr?.IsRequired ?? !param.HasDefaultValue,
                        DefaultValue = param.ParameterType.IsValueType ? 
                            Activator.CreateInstance(param.ParameterType) : null
                    });
                }
            }
            
            return parameters;
        }
        
        /// <summary>
        /// True for [Required] properties and for any string property named "Name", ignoring case;
        /// false otherwise.
        /// </summary>
        private static bool IsPropertyRequired(PropertyInfo property)
        {
            // Check for Required attribute
            if (property.GetCustomAttribute<System.ComponentModel.DataAnnotations.RequiredAttribute>() != null)
                return true;
                
            // Check for common required properties (Name, etc.)
            if (property.PropertyType == typeof(string) && 
                property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                return true;
                
            return false;
        }
        
        /// <summary>
        /// Returns the type of the first [FromQuery] or [FromBody] parameter, or null when there is
        /// none.
        /// </summary>
        private static Type GetRequestType(MethodInfo method)
        {
            var methodParams = method.GetParameters();
            
            // Suche nach [FromQuery] oder [FromBody] Parameter
            var requestParam = methodParams.FirstOrDefault(p => 
                p.GetCustomAttribute<FromQueryAttribute>() != null ||
                p.GetCustomAttribute<FromBodyAttribute>() != null);
                
            return requestParam?.ParameterType;
        }
        
        /// <summary>
        /// Collects method-level [Authorize] attributes, then controller-level ones unless the
        /// method carries [AllowAnonymous]. Each policy is mapped to a scope, unknown ones are
        /// dropped, and duplicates are skipped. Example: controller Policy "ReadLists" and method
        /// Policy "WriteLists" give [write:lists, read:lists]. Attributes without a Policy
        /// contribute nothing.
        /// </summary>
        private static List<string> ExtractRequiredScopes(MethodInfo method)
        {
            var scopes = new List<string>();
            
            // Check for [Authorize] attributes on the method and its controller
            var authorizeAttributes = method.GetCustomAttributes<AuthorizeAttribute>(true).ToList();
            if (method.GetCustomAttribute<AllowAnonymousAttribute>(true) == null && method.ReflectedType != null)
            {
                authorizeAttributes.AddRange(method.ReflectedType.GetCustomAttributes<AuthorizeAttribute>(true));
            }
            foreach (var authAttr in authorizeAttributes)
            {
                if (!string.IsNullOrEmpty(authAttr.Policy))
                {
                    // Map policies to scopes
                    var requiredScope = MapPolicyToScope(authAttr.Policy);
                    if (!string.IsNullOrEmpty(requiredScope) && !scopes.Contains(requiredScope))
                    {
                        scopes.Add(requiredScope);
                    }
                }
            }
            
            return scopes;
        }
        
        /// <summary>
        /// Exact, case-sensitive match. An unlisted policy returns null, so it adds no scope
        /// requirement at tool level.
        /// </summary>
        private static string MapPolicyToScope(string policyName)
        {
            return policyName switch
            {
                "ReadLists" => "read:lists",
                "WriteLists" => "write:lists", 
                "ReadAlerts" => "read:alerts",
                "WriteAlerts" => "write:alerts",
                "ReadBox" => "read:box",
                "WriteBox" => "write:box",
                "ReadHubflows" => "read:hubflows",
                "WriteHubflows" => "write:hubflows",
                "ReadFiles" => "read:files",
                "WriteFiles" => "write:files",
                _ => null
            };
        }
        
        /// <summary>
        /// Precedence is a DefaultValueAttribute, then null for Nullable&lt;T&gt;, then the zero
        /// value for other value types, then null for reference types. Examples: [DefaultValue(10)]
        /// int gives 10, int? gives null, int gives 0.
        /// </summary>
        private static object GetDefaultValue(PropertyInfo property)
        {
            // Check for default value attribute
            var defaultAttr = property.GetCustomAttribute<DefaultValueAttribute>();
            if (defaultAttr != null)
                return defaultAttr.Value;
                
            // Return type-specific defaults
            if (property.PropertyType.IsValueType)
            {
                var underlyingType = Nullable.GetUnderlyingType(property.PropertyType);
                if (underlyingType != null)
                    return null; // Nullable types default to null
                    
                return Activator.CreateInstance(property.PropertyType);
            }
            
            return null; // Reference types default to null
        }
        
        /// <summary>
        /// Lowercases only the first character: "UserId" becomes "userId" and "ID" becomes "iD".
        /// Empty input and names that already start lowercase are returned unchanged.
        /// </summary>
        private static string ToCamelCase(string input)
        {
            if (string.IsNullOrEmpty(input) || char.IsLower(input[0]))
                return input;
            
            return char.ToLower(input[0]) + input.Substring(1);
        }
        
        /// <summary>
        /// Gibt alle entdeckten Endpoints zurück
        /// </summary>
        public static IReadOnlyDictionary<string, EndpointInfo> GetEndpoints()
        {
            // Returns the live registry itself rather than a snapshot.
            return _endpoints;
        }
    }
    
    /// <summary>
    /// Informationen über einen automatisch entdeckten MCP-Endpoint
    /// </summary>
    public class EndpointInfo
    {
        public string ToolName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Invoked by reflection on a DI-resolved instance of ControllerType.
        /// </summary>
        public MethodInfo Method { get; set; }
        /// <summary>
        /// Must be registered in DI, because execution resolves it with GetRequiredService.
        /// </summary>
        public Type ControllerType { get; set; }
        /// <summary>
        /// The flattened, camel-cased inputs that GetTools advertises.
        /// </summary>
        public List<McpParameterInfo> Parameters { get; set; } = new();
        /// <summary>
        /// Type of the first [FromQuery] or [FromBody] parameter, or null.
        /// </summary>
        public Type RequestType { get; set; }
        /// <summary>
        /// An empty list means the tool runs without any scope check.
        /// </summary>
        public List<string> RequiredScopes { get; set; } = new();
        public McpAnnotationInfo Annotations { get; set; } = new();
        /// <summary>
        /// Optional MIME type for binary endpoints. When set, the endpoint result
        /// is returned as base64-encoded binary content.
        /// </summary>
        public string OutputMimeType { get; set; }
    }

    /// <summary>
    /// Carries base64-encoded binary content from an endpoint to the MCP response layer.
    /// </summary>
    public class McpBinaryContent
    {
        /// <summary>
        /// Base64-encoded binary data.
        /// </summary>
        public string Base64Data { get; set; } = string.Empty;

        /// <summary>
        /// MIME type of the decoded data, e.g. "image/png".
        /// </summary>
        public string MimeType { get; set; } = "application/octet-stream";
    }
    
    /// <summary>
    /// Informationen über einen Parameter
    /// </summary>
    public class McpParameterInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Mapped to an MCP type string by GetMcpParameterType when tools are listed.
        /// </summary>
        public Type Type { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// Taken from a DefaultValueAttribute or the type's zero value; it is not included in the
        /// tool definitions.
        /// </summary>
        public object DefaultValue { get; set; }
    }
    
    /// <summary>
    /// MCP Annotation Info for Auto Discovery
    /// </summary>
    public class McpAnnotationInfo
    {
        public string HumanReadableTitle { get; set; }
        /// <summary>
        /// A null hint is left out of the annotation dictionary; discovery always sets this one.
        /// </summary>
        public bool? IsReadOnly { get; set; }
        public bool? IsDestructive { get; set; }
        public bool? IsIdempotent { get; set; }
        public bool? IsOpenWorld { get; set; }
        
        /// <summary>
        /// Adds only the hints that have values, using MCP annotation keys. Example: IsReadOnly =
        /// true and everything else unset gives {"readOnlyHint": true}.
        /// </summary>
        public Dictionary<string, object> ToAnnotationDefinitions()
        {
            var annotations = new Dictionary<string, object>();
            
            if (!string.IsNullOrEmpty(HumanReadableTitle))
                annotations.Add("title", HumanReadableTitle);
            
            if (IsReadOnly.HasValue)
                annotations.Add("readOnlyHint", IsReadOnly.Value);
            
            if (IsDestructive.HasValue)
                annotations.Add("destructiveHint", IsDestructive.Value);
            
            if (IsIdempotent.HasValue)
                annotations.Add("idempotentHint", IsIdempotent.Value);
            
            if (IsOpenWorld.HasValue)
                annotations.Add("openWorldHint", IsOpenWorld.Value);
                
            return annotations;
        }
    }
    
    /// <summary>
    /// Attribute zur Markierung von MCP-Endpoints
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class McpEndpointAttribute : Attribute
    {
        /// <summary>
        /// Key in the discovery registry; a later method using the same name replaces the earlier
        /// one.
        /// </summary>
        public string ToolName { get; set; }
        public string Description { get; set; }
        public bool IsReadonly { get; set; } = false;
        /// <summary>
        /// A non-empty value switches execution to binary output via ExtractBinaryContent.
        /// </summary>
        public string OutputMimeType { get; set; }
        
        public McpEndpointAttribute(string toolName, string description, bool isReadonly = false, string outputMimeType = null)
        {
            ToolName = toolName;
            Description = description;
            IsReadonly = isReadonly;
            OutputMimeType = outputMimeType;
        }
    }
}
