using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.Box;

/// <summary>
/// Service for sending SignalR notifications related to boxes
/// </summary>
internal class SignalrBoxNotificationService : SignalrNotificationServiceBase, ISignalrBoxNotificationService
{
    public SignalrBoxNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor) : base(hubContext, httpContextAccessor)
    {
    }

    /// <inheritdoc />
    public async Task SendBoxUpdatedNotificationAsync(
        int boxId,
        object value,
        BoxActionEnum action,
        string? sendOnlyToConnectionId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var notificationPayload = new
            {
                boxId = boxId,
                action = action.ToString(),
                value = value
            };

            // Routing rules:
            // - PullBoxes → the box group, like every pull request.
            // - Sensitive ops → the privileged box group.
            // - Everything else → Box entity.
            var entityType = action == BoxActionEnum.PullBoxes
                ? SignalrEntityEnum.Box
                : (IsSensitiveBoxAction(action) ? SignalrEntityEnum.BoxPrivileged : SignalrEntityEnum.Box);

            // SendOnly: deliver to one connection only, bypassing the group fan-out.
            await SendBoxUpdateNotificationToGroupAsync(notificationPayload, boxId, entityType, sendOnlyToConnectionId, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send variable value updated notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Adding an action here moves its updates out of the Box group and into BoxActivity.
    /// </summary>
    private static bool IsSensitiveBoxAction(BoxActionEnum action)
    {
        return action == BoxActionEnum.Write
               || action == BoxActionEnum.Archive;
    }

    /// <inheritdoc />
    public async Task SendPullBoxesNotificationAsync(int boxId)
    {
        try
        {
            var notificationPayload = new
            {
                action = "PullBoxes"
            };

            // The payload has no boxId, because the group name already identifies the box.
            await SendBoxUpdateNotificationToGroupAsync(notificationPayload, boxId, SignalrEntityEnum.Box).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send PullBoxes notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Sends a box update notification to a SignalR group.
    /// </summary>
    /// <param name="payload">The notification payload.</param>
    /// <param name="boxId">The unique identifier of the updated box.</param>
    /// <param name="entity">The SignalR entity type (e.g. <see cref="SignalrEntityEnum.Box"/> for box detail clients or <see cref="SignalrEntityEnum.BoxActivity"/> for sensitive activity clients).</param>
    /// <param name="sendOnlyToConnectionId">When specified, deliver to that single connection instead of fanning out to the group.</param>
    /// <param name="cancellationToken">Cancellation token for the async operation.</param>
    private Task SendBoxUpdateNotificationToGroupAsync(object payload, int boxId, SignalrEntityEnum entity, string? sendOnlyToConnectionId = null, CancellationToken cancellationToken = default)
    {
        // A null connection ID means group fan-out; any non-null value, even an empty string,
        // targets a single client.
        if (sendOnlyToConnectionId == null)
        {
            return SendNotificationToGroupAsync(entity, boxId, payload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameBoxUpdated, cancellationToken);
        }

        return SendNotificationToClientAsync(payload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameBoxUpdated, sendOnlyToConnectionId, cancellationToken);
    }
}
