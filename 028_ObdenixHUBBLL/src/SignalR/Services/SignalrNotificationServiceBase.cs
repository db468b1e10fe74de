/*
 * Shared base for services that push live updates through the LiveUpdatesHub context. Each send
 * serializes its payload to a camel-cased JSON string with Newtonsoft and passes that string, not
 * the object, as the client method's argument, so clients receive text to parse. Group sends build
 * the group name from an entity enum plus a keyword through SignalrHelper, and leave out the
 * connection behind the current HTTP request when one is known.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Helpers;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR;

namespace Obdenix.HUB.BLL.SignalR.Services;

public abstract class SignalrNotificationServiceBase
{
    /// <summary>
    /// The same instance is exposed through the HttpContextAccessor property; the send methods read
    /// this private field.
    /// </summary>
    private readonly IHttpContextAccessor httpContextAccessor;

    protected SignalrNotificationServiceBase(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;

        this.HubContext = hubContext;
        this.HttpContextAccessor = this.httpContextAccessor;
    }

    protected IHubContext<LiveUpdatesHub> HubContext { get; }
    protected IHttpContextAccessor HttpContextAccessor { get; }

    /// <summary>
    /// Example: when the current request carries connection "abc", every member of the group except
    /// "abc" is called with (json, "abc"); with no current connection every member is called with
    /// (json) only.
    /// </summary>
    protected async Task SendNotificationToGroupAsync(SignalrEntityEnum signalrEntityEnum, object entityKeyword, object data, string clientMethodName, CancellationToken cancellationToken = default)
    {
        var connectionId = SignalRHelper.GetCurrentConnectionId(this.httpContextAccessor)!;
        var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        var groupName = SignalrHelper.GetGroupNameForEnum(signalrEntityEnum, entityKeyword);

        if (connectionId is not null)
        {
            await HubContext.Clients.GroupExcept(groupName, new List<string> { connectionId }).SendAsync(clientMethodName, json, connectionId, cancellationToken);
        }
        else
        {
            await HubContext.Clients.Group(groupName).SendAsync(clientMethodName, json, cancellationToken);
        }
    }

    protected async Task SendNotificationToClientAsync(object data, string clientMethodName, string connectionId, CancellationToken cancellationToken = default)
    {
        var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        await HubContext.Clients.Client(connectionId).SendAsync(clientMethodName, json, cancellationToken);
    }

    /// <summary>
    /// Sends the same JSON to the union of the listed groups; the names must already be full group
    /// names, and this send takes no cancellation token.
    /// </summary>
    protected async Task SendNotificationToGroupsAsync(List<string> groupNames, object data, string clientMethodName)
    {
        var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        await HubContext.Clients.Groups(groupNames).SendAsync(clientMethodName, json);
    }
}
