/*
 * Decides whether the current user may receive a group's web runtime updates.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.WebRuntimes
{
    public interface ISignalrWebRuntimeValidationService
    {
        Task<bool> CanCurrentUserJoinToWebRuntimesUpdates(int userGroupId);
    }
}
