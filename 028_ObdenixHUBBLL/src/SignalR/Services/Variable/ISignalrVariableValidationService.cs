/*
 * Decides whether the current user may receive a group's variable updates.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.Variable
{
    public interface ISignalrVariableValidationService
    {
        Task<bool> CanCurrentUserJoinToUserGroupVariablesUpdates(int userGroupId);
    }
}
