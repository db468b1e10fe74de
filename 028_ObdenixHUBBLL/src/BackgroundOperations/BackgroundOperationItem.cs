using MediatR;

namespace Obdenix.HUB.BLL.BackgroundOperations
{
    /// <summary>
    /// One queued background request with the job id, user and organization it runs for.
    /// </summary>
    public sealed record BackgroundOperationItem(
        Guid Id,
        int UserId,
        int OrgId,
        BackgroundOperationType OperationType,
        IBaseRequest Request);
}
