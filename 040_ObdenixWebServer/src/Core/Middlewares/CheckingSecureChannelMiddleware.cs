/*
 * Middleware that gates each request by transport and port, using the matched endpoint's
 * attributes and the UnsecureChannelDisabled setting. When that setting is on, any plain-HTTP
 * request gets 404 unless its endpoint carries AllowUnsecureAddressAttribute. When it is off, only
 * endpoints marked UseSecureAddressAttribute are restricted. They pass over HTTPS on port 40405 or
 * with AllowUnsecureAddressAttribute, and get 404 otherwise.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Obdenix.WebServer.Core.Attributes;

namespace Obdenix.WebServer.Core.Middlewares;

public class CheckingSecureChannelMiddleware
{
    private readonly RequestDelegate _next;

    public CheckingSecureChannelMiddleware(RequestDelegate next)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
    }

    public async Task Invoke(HttpContext context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        var endpoint = context.GetEndpoint();

        WebServerConfiguration.TryGetValue("UnsecureChannelDisabled", out bool unsecureChannelDisabled);

        var secureAttribute = endpoint?.Metadata.GetOrderedMetadata<UseSecureAddressAttribute>() ?? Array.Empty<UseSecureAddressAttribute>();

        var request = context.Request;

        var allowUnsecureAttribute = endpoint?.Metadata.GetMetadata<AllowUnsecureAddressAttribute>();

        if (unsecureChannelDisabled)
        {
            if (!request.IsHttps && allowUnsecureAttribute == null)
            {
                // The 404 has no body, and the pipeline stops here.
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            else
            {
                await _next.Invoke(context);
                return;
            }
        }

        // Also true when no endpoint matched, because the fallback is an empty array.
        if (secureAttribute != null && secureAttribute.Count == 0)
        {
            await _next(context);
            return;
        }

        // && binds tighter than ||. For example, HTTPS on port 443 to a secure endpoint without
        // AllowUnsecureAddressAttribute falls through to 404.
        if (allowUnsecureAttribute != null || request.IsHttps && request.Host.Port == 40405)
        {
            //Bei Anfragen über HTTPS auf dem falschen Port wird die Verbindung auch abgelehnt, wenn diese nicht im SecureChannel-Endpoint verarbeitet werden.
            await _next(context);
            return;
        }

        context.Response.StatusCode = StatusCodes.Status404NotFound;
    }
}
