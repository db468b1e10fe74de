/*
 * Accepts box notifications and discards them: both methods ignore every argument, including the
 * cancellation token, and return an already completed Task, so nothing is sent.
 */
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSignalrBoxNotificationService : ISignalrBoxNotificationService
{
    public Task SendBoxUpdatedNotificationAsync(int boxId, object? value, BoxActionEnum action, string? sendOnlyToConnectionId = null, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;

    public Task SendPullBoxesNotificationAsync(int boxId) => Task.CompletedTask;
}
