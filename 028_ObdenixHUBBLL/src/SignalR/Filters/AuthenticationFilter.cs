/*
 * SignalR hub filter that refuses connections from unauthorized sessions. It also gates each hub
 * method invocation on the access rights named by HUBAuthorizeAttribute on that method. A method
 * with no such attribute runs for any connected user; otherwise the user needs at least one of the
 * listed rights.
 */
using Serilog;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;

namespace Obdenix.HUB.BLL.SignalR.Filters;

public class AuthenticationFilter(
    IAuthSessionService authSessionService,
    ISecurityService securityService)
    : IHubFilter
{
    #region Methods

    /// <summary>
    /// Collects rights from every HUBAuthorizeAttribute on the method, inherited ones included, and
    /// removes duplicates so each right is checked once.
    /// </summary>
    private static List<AccessRightEnum> GetAccessRightsFromAttributes(
        HubInvocationContext invocationContext)
    {
        var operationAccessRights = new List<AccessRightEnum>();
        var hUBAuthorizeAttributes =
            invocationContext.HubMethod.GetCustomAttributes(typeof(HUBAuthorizeAttribute), true).OfType<HUBAuthorizeAttribute>()
                .ToList();

        foreach (var item in hUBAuthorizeAttributes)
            operationAccessRights.AddRange(item.AccessRights);

        return operationAccessRights.Distinct().ToList();
    }

    private async Task<bool> CheckAccessRightsAsync(IEnumerable<AccessRightEnum> operationAccessRights)
    {
        // Any single right is enough: the loop stops at the first match, and each right is passed
        // to the security service by its enum name.
        foreach (var accessRight in operationAccessRights)
            if (await securityService.HasUserAccessRight(accessRight.ToString()))
                return true;

        return false;
    }

    #endregion

    #region Implementation of IHubFilter

    public async Task OnConnectedAsync(HubLifetimeContext context,
        Func<HubLifetimeContext, Task> next)
    {
        if (!securityService.IsAuthorized)
        {
            // Aborting before next is called means the connection never reaches the hub.
            context.Context.Abort();
            return;
        }
        await next(context);
    }

    public async ValueTask<object?> InvokeMethodAsync(HubInvocationContext invocationContext,
        Func<HubInvocationContext, ValueTask<object?>> next)
    {
        try
        {
            var operationAccessRights = GetAccessRightsFromAttributes(invocationContext);
            if (operationAccessRights.Count > 0)
                if (!await CheckAccessRightsAsync(operationAccessRights))
                    throw new HubException("User is not authenticated.");
            return await next(invocationContext);
        }
        catch (Exception ex)
        {
            // Errors thrown by the hub method itself also pass through here; they are logged and
            // rethrown unchanged.
            Log.Error(ex, "An error occurred in the signalr authentication filter: {Message}", ex.Message);
            throw;
        }
    }

    #endregion
}
