/*
 * Implements the flow projects SignalR notifier with methods that do nothing and return an already
 * completed task, so callers can await them without any client receiving an update.
 */
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSignalrFlowProjectsNotificationService : ISignalrFlowProjectsNotificationService
{
    public Task SendFlowProjectsUpdatedNotificationAsync(int userGroupId, object projectData)
    {
        return Task.CompletedTask;
    }

    public Task SendFlowStepStateUpdatedNotificationAsync(int userGroupId, object stepState)
    {
        return Task.CompletedTask;
    }

    public Task SendFlowLogUpdatedNotificationAsync(int userGroupId, object logUpdate)
    {
        return Task.CompletedTask;
    }
}
