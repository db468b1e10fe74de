/*
 * Decides whether the current user may receive a group's flow project updates.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.FlowProjects
{
    public interface ISignalrFlowProjectsValidationService
    {
        Task<bool> CanCurrentUserJoinToFlowProjectsUpdates(int userGroupId);
    }
}
