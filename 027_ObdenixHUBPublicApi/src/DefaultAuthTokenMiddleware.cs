using Microsoft.AspNetCore.Http;

namespace Obdenix.HUB.Public.Api;

/// <summary>
/// Injects a default JWT authentication token into requests that carry no Authorization header.
/// </summary>
public class DefaultAuthTokenMiddleware
{
    private readonly RequestDelegate _next;
    private const string DefaultToken = "<default-auth-token>";

    public DefaultAuthTokenMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // If no authorization header is present, inject the default JWT token as authorization.
        if (!context.Request.Headers.ContainsKey("Authorization"))
        {
            context.Request.Headers.Add("Authorization", $"Bearer {DefaultToken}");
        }

        await _next(context);
    }
}
