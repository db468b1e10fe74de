/*
 * Pushes box overview changes to a user group: boxes added or deleted, a box moved to a box group,
 * a box group renamed, and a prompt to pull boxes again. One method instead sends to every
 * listener, with a BoxOverviewActionEnum naming the change.
 */
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.Common.SignalR;

namespace Obdenix.HUB.BLL.SignalR.Services.BoxOverview
{
    public interface ISignalrBoxOverviewNotificationService
    {
        Task SendBoxAddNotificationAsync(BoxListItemResponse box, int userGroupId);

        Task SendBoxDeleteNotificationAsync(int userGroupId, int boxId);

        Task SendBoxGroupChangeNotificationAsync(int userGroupId, int boxId, int boxGroupId, string boxGroupName);

        Task SendBoxGroupNameChangeNotificationAsync(int userGroupId, int boxGroupId, string boxGroupName);

        Task SendToAllBoxOverviewUpdatedNotificationAsync(object value, BoxOverviewActionEnum action);

        Task SendPullBoxesNotificationAsync(int userGroupId);
    }
}
