/*
 * Registers CheckingSecureChannelMiddleware; it has to run after routing so that GetEndpoint sees
 * the matched endpoint's attributes.
 */
using System;
using Microsoft.AspNetCore.Builder;

namespace Obdenix.WebServer.Core.Middlewares;

public static class CheckingSecureChannelEndpointsExtensions
{
    public static IApplicationBuilder UseCheckingSecureChannel(this IApplicationBuilder app)
    {
        if (app == null) throw new ArgumentNullException(nameof(app));

        return app.UseMiddleware<CheckingSecureChannelMiddleware>();
    }
}
