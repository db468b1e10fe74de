/*
 * Returns the current request's X-SignalR-ConnectionId header value, or null when there is no HTTP
 * context or no such header.
 */
using Microsoft.AspNetCore.Http;

namespace Obdenix.HUB.Common.SignalR
{
    public static class SignalRHelper
    {
        public static string GetCurrentConnectionId(IHttpContextAccessor httpContextAccessor)
        {
            var ctx = httpContextAccessor.HttpContext;
            return ctx != null && ctx.Request.Headers.ContainsKey("X-SignalR-ConnectionId")
                ? (string)ctx.Request.Headers["X-SignalR-ConnectionId"]
                : null;
        }
    }
}
