/*
 * Decides whether the current user may receive a shared variable list's updates.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.List
{
    public interface ISignalrListValidationService
    {
        Task<bool> CanCurrentUserJoinToListUpdates(int sharedVariableListId);
    }
}
