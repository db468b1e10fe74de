using Obdenix.HUB.BLL.BackgroundOperations;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Runs background operations and keeps track of their state.
/// </summary>
public interface IBackgroundOperationService
{
    /// <summary>
    /// Register and run an operation. If <paramref name="uniquenessKey"/> is set and
    /// a Pending/Running operation already exists with that key, the existing one is
    /// returned (<see cref="EnqueueResult.Deduplicated"/> = true).
    /// </summary>
    Task<EnqueueResult> EnqueueAsync(
        MediatR.IBaseRequest request,
        BackgroundOperationType operationType,
        int userId,
        int orgId,
        string? uniquenessKey = null,
        CancellationToken cancellationToken = default);

    /// <summary>Current state of an operation, or null if unknown.</summary>
    OperationState? Get(Guid id);

    /// <summary>
    /// Wire the host's app-lifetime shutdown token so running operations can
    /// stop when the host stops.
    /// </summary>
    void AttachShutdownToken(CancellationToken token);

    /// <summary>
    /// Per-user per-org list of operations.
    /// </summary>
    IReadOnlyList<OperationState> GetForUserOrg(int userId, int orgId);
}
