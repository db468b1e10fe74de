/*
 * Provides a no-op version of the box overview SignalR notifier. Each method returns a task that
 * is already completed and sends nothing, so code that depends on the interface can run where no
 * SignalR hub is available. None of the methods read their arguments.
 */
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.Common.SignalR;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSignalrBoxOverviewNotificationService : ISignalrBoxOverviewNotificationService
{
    public Task SendBoxAddNotificationAsync(BoxListItemResponse box, int userGroupId)
    {
        return Task.CompletedTask;
    }

    public Task SendBoxDeleteNotificationAsync(int userGroupId, int boxId)
    {
        return Task.CompletedTask;
    }

    public Task SendBoxGroupChangeNotificationAsync(int userGroupId, int boxId, int boxGroupId, string boxGroupName)
    {
        return Task.CompletedTask;
    }

    public Task SendBoxGroupNameChangeNotificationAsync(int userGroupId, int boxGroupId, string boxGroupName)
    {
        return Task.CompletedTask;
    }

    public Task SendToAllBoxOverviewUpdatedNotificationAsync(object value, BoxOverviewActionEnum action)
    {
        return Task.CompletedTask;
    }

    public Task SendPullBoxesNotificationAsync(int userGroupId)
    {
        return Task.CompletedTask;
    }
}
