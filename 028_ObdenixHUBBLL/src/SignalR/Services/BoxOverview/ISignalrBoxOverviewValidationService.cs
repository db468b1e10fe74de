/*
 * Decides whether the current user may receive a group's box overview updates.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.BoxOverview
{
    public interface ISignalrBoxOverviewValidationService
    {
        Task<bool> CanCurrentUserJoinToBoxOverviewUpdates(int userGroupId);
    }
}
