/*
 * Decides whether the current user may join updates for the given boxes, giving one bool for the
 * list.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.Box
{
    public interface ISignalrBoxValidationService
    {
        Task<bool> CanCurrentUserJoinToBoxesUpdates(List<int> boxIds);
    }
}
