/*
 * Broadcasts a web runtime's state change to every user group linked to its application. It opens
 * its own DI scope to resolve the database, reads the user group ids for the application id, and
 * then sends one shared payload to each of those groups whose WebRuntimes group name is present in
 * LiveUpdatesHub.GroupsList.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Helpers;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Data;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;

internal class SignalrWebRuntimeNotificationService : SignalrNotificationServiceBase, ISignalrWebRuntimeNotificationService
{
    private readonly IServiceScopeFactory scopeFactory;

    public SignalrWebRuntimeNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor, IServiceScopeFactory scopeFactory) : base(hubContext, httpContextAccessor)
    {
        this.scopeFactory = scopeFactory;
    }

    public async Task SendWebRuntimeStateUpdatedNotificationAsync(string applicationId, string instanceId, bool isRunning, int connectedViewers, bool isStarting = false)
    {
        try
        {
            List<int> userGroupIds;
            // The scope, and the database resolved from it, are disposed as soon as the ids are
            // read, before any message goes out.
            using (var scope = this.scopeFactory.CreateScope())
            {
                var obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                // A missing database registration ends the call quietly, with nothing sent and
                // nothing logged.
                if (obdenixDatabase is null)
                {
                    return;
                }
                userGroupIds = await obdenixDatabase.WebRuntimeProjectRepository.GetUserGroupIdsForApplicationIdAsync(applicationId).ConfigureAwait(false);
            }
            
            if (userGroupIds.Count == 0)
            {
                return;
            }

            // One payload object serves every group; its PascalCase names reach clients
            // camel-cased, for example applicationId and isRunning.
            var payload = new
            {
                ApplicationId = applicationId,
                InstanceId = instanceId,
                IsRunning = isRunning,
                ConnectedViewers = connectedViewers,
                IsStarting = isStarting,
            };
            
            foreach (var userGroupId in userGroupIds)
            {
                var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.WebRuntimes, userGroupId);
                // Groups with no entry in the hub's GroupsList are skipped; the lookup is repeated
                // for each user group id.
                if (LiveUpdatesHub.GroupsList.ContainsKey(groupName))
                {
                    await SendNotificationToGroupAsync(SignalrEntityEnum.WebRuntimes, userGroupId, payload, "WebRuntimeStateUpdated").ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send web runtime state updated notification for instance {InstanceId} of {ApplicationId}. Error: {Error}", instanceId, applicationId, ex.Message);
        }
    }
}
