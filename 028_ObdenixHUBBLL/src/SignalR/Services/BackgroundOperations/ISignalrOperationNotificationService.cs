using Obdenix.HUB.BLL.BackgroundOperations;

namespace Obdenix.HUB.BLL.SignalR.Services.BackgroundOperations;

/// <summary>
/// Notifies a user once a background operation ends.
/// </summary>
public interface ISignalrOperationNotificationService
{
    /// <summary>
    /// Pushes the final operation state to the user.
    /// </summary>
    Task SendCompletedAsync(int userId, int orgId, Guid operationId, BackgroundOperationType operationType, OperationStatus status, object result, string error, CancellationToken cancellationToken = default);
}
