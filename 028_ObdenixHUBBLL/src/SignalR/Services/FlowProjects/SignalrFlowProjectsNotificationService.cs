using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Helpers;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.FlowProjects;

/// <summary>
/// Service for sending SignalR notifications related to flow projects
/// </summary>
internal class SignalrFlowProjectsNotificationService : SignalrNotificationServiceBase, ISignalrFlowProjectsNotificationService
{
    public SignalrFlowProjectsNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor) : base(hubContext, httpContextAccessor)
    {
    }

    /// <summary>
    /// Sends notification about updated flow projects to users
    /// </summary>
    /// <param name="userGroupId">User group ID notification should be sent to</param>
    /// <param name="projectData">Updated flow projects data</param>
    public async Task SendFlowProjectsUpdatedNotificationAsync(int userGroupId, object projectData)
    {
        try
        {
            // Send notification to the specific user group
            await SendNotificationToGroupAsync(SignalrEntityEnum.FlowProjects, userGroupId, projectData, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameFlowProjectsUpdated).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send flow projects updated notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Step state updates can be frequent, so the send is skipped entirely when no connection has
    /// joined the group.
    /// </summary>
    public async Task SendFlowStepStateUpdatedNotificationAsync(int userGroupId, object stepState)
    {
        try
        {
            // Skip if no clients are subscribed to this user group for flow projects
            var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.FlowProjects, userGroupId);
            // GroupsList is the hub's own registry of joined groups; a group missing from it means
            // nobody is listening, and no message is built or sent.
            if (!LiveUpdatesHub.GroupsList.ContainsKey(groupName))
            {
                return;
            }

            await SendNotificationToGroupAsync(SignalrEntityEnum.FlowProjects, userGroupId, stepState, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameFlowStepStateUpdated).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send flow step state updated notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Uses the same empty-group guard as step state updates; the payload object is forwarded
    /// unchanged.
    /// </summary>
    public async Task SendFlowLogUpdatedNotificationAsync(int userGroupId, object logUpdate)
    {
        try
        {
            // Skip if no clients are subscribed to this user group for flow projects
            var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.FlowProjects, userGroupId);
            if (!LiveUpdatesHub.GroupsList.ContainsKey(groupName))
            {
                return;
            }

            await SendNotificationToGroupAsync(SignalrEntityEnum.FlowProjects, userGroupId, logUpdate, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameFlowLogUpdated).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send flow log updated notification. Error: {Error}", ex.Message);
        }
    }
}
