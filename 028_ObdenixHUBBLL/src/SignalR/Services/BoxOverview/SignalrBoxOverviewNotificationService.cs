using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.BoxOverview;

/// <summary>
/// Service for sending SignalR notifications related to box overview
/// </summary>
internal class SignalrBoxOverviewNotificationService : SignalrNotificationServiceBase, ISignalrBoxOverviewNotificationService
{
    public SignalrBoxOverviewNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor) : base(hubContext, httpContextAccessor)
    {
    }

    /// <summary>
    /// Sends notification about new box added to the user group
    /// </summary>
    /// <param name="box">The added box data</param>
    /// <param name="userGroupId">The user group ID of the box</param>
    public async Task SendBoxAddNotificationAsync(BoxListItemResponse box, int userGroupId)
    {
        try
        {
            var notificationPayload = new
            {
                action = BoxOverviewActionEnum.Add.ToString(),
                value = box
            };

            await SendBoxesOverviewUpdateNotificationToGroupAsync(notificationPayload, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send box add notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about group change of a box to all box overview subscribers
    /// </summary>
    public async Task SendBoxGroupChangeNotificationAsync(int userGroupId, int boxId, int boxGroupId, string boxGroupName)
    {
        try
        {
            var notificationPayload = new
            {
                boxId = boxId,
                boxGroupId = boxGroupId,
                boxGroupName = boxGroupName,
                action = BoxOverviewActionEnum.BoxGroupChange.ToString()
            };

            await SendBoxesOverviewUpdateNotificationToGroupAsync(notificationPayload, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send box group change notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about a box group name change to all box overview subscribers
    /// </summary>
    public async Task SendBoxGroupNameChangeNotificationAsync(int userGroupId, int boxGroupId, string boxGroupName)
    {
        try
        {
            var notificationPayload = new
            {
                boxGroupId = boxGroupId,
                boxGroupName = boxGroupName,
                action = BoxOverviewActionEnum.BoxGroupNameChange.ToString()
            };

            await SendBoxesOverviewUpdateNotificationToGroupAsync(notificationPayload, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send box group name change notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about deleted box to all box overview subscribers
    /// </summary>
    /// <param name="userGroupId">The user group ID of the removed box</param>
    /// <param name="boxId">The ID of the removed box</param>
    public async Task SendBoxDeleteNotificationAsync(int userGroupId, int boxId)
    {
        try
        {
            var notificationPayload = new
            {
                boxId = boxId,
                action = BoxOverviewActionEnum.Delete.ToString(),
                value = true
            };

            await SendBoxesOverviewUpdateNotificationToGroupAsync(notificationPayload, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send box delete notification. Error: {Error}", ex.Message);
        }
    }

    public async Task SendPullBoxesNotificationAsync(int userGroupId)
    {
        try
        {
            var notificationPayload = new
            {
                action = BoxOverviewActionEnum.PullBoxes.ToString()
            };

            await SendBoxesOverviewUpdateNotificationToGroupAsync(notificationPayload, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send PullBoxes notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Broadcasts to every box overview group currently registered in the hub, whatever user group
    /// it belongs to.
    /// </summary>
    public async Task SendToAllBoxOverviewUpdatedNotificationAsync(object value, BoxOverviewActionEnum action)
    {
        try
        {
            // Get all groups that are boxesOverviewGroups
            var boxesOverviewGroups = LiveUpdatesHub.GroupsList
                .Where(g => g.Key.StartsWith("boxesOverviewGroup-"))
                .Select(g => g.Key)
                .ToList();

            var notificationPayload = new
            {
                action = action.ToString(),
                value = value
            };

            // Send notification to each group
            await SendNotificationToGroupsAsync(boxesOverviewGroups, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameBoxOverviewUpdated).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send all boxes notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Sends a box update notification to a SignalR group.
    /// </summary>
    /// <param name="payload">The notification payload.</param>
    /// <param name="userGroupId">The user group ID of the updated box.</param>
    private Task SendBoxesOverviewUpdateNotificationToGroupAsync(object payload, int userGroupId)
    {
        return SendNotificationToGroupAsync(SignalrEntityEnum.BoxesOverview, userGroupId, payload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameBoxOverviewUpdated);
    }
}
