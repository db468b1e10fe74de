/*
 * Extends the default SignalR lifetime manager so that a disconnecting connection is first removed
 * from each group it belongs to. The group set is read through reflection from a non-public
 * GroupNames property, and removal goes through an IGroupManager stored under the "Groups" key of
 * the connection's Items.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace Obdenix.HUB.BLL.SignalR;

public class CustomHubLifetimeManager<THub> : DefaultHubLifetimeManager<THub>
    where THub : Hub
{
    public CustomHubLifetimeManager(ILogger<DefaultHubLifetimeManager<THub>> logger): base(logger)
    {
       
    }
    
    public override async Task OnDisconnectedAsync(HubConnectionContext connection)
    {
        var groupNames = connection.GetType()
            .GetProperty("GroupNames", BindingFlags.NonPublic | BindingFlags.Instance)?
            .GetValue(connection) as HashSet<string>;
        // If reflection finds no such property, or its value is not a HashSet<string>, the
        // disconnect falls back to the default behaviour alone.
        if (groupNames is null)
        {
            await base.OnDisconnectedAsync(connection);
            return;
        }
        
        var groupManager = connection.Items.TryGetValue("Groups", out var groupsItem) ? groupsItem as IGroupManager : null;

        // Without a stored group manager the loop removes nothing, yet the base cleanup below
        // still runs.
        foreach (var groupName in groupNames)
            if (groupManager is not null)
            {
                await groupManager.RemoveFromGroupAsync(connection.ConnectionId, groupName);
            }

        await base.OnDisconnectedAsync(connection);
    }
}
