/*
 * Sends flow project, step state and log updates to a user group; each payload is a plain object,
 * so the caller sets its shape.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.FlowProjects
{
    public interface ISignalrFlowProjectsNotificationService
    {
        Task SendFlowProjectsUpdatedNotificationAsync(int userGroupId, object projectData);

        Task SendFlowStepStateUpdatedNotificationAsync(int userGroupId, object stepState);

        Task SendFlowLogUpdatedNotificationAsync(int userGroupId, object logUpdate);
    }
}
