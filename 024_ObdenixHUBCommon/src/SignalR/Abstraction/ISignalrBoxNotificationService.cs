/*
 * Sends SignalR box notifications: updates that carry a value and a BoxActionEnum action with an
 * optional target connection id, and pull-boxes notices for a box id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.SignalR.Abstraction;

public interface ISignalrBoxNotificationService
{
    Task SendBoxUpdatedNotificationAsync(
        int boxId,
        object value,
        BoxActionEnum action,
        string sendOnlyToConnectionId = null,
        CancellationToken cancellationToken = default);

    Task SendPullBoxesNotificationAsync(int boxId);
}
