/*
 * Contract for pushing a titled, tagged message to a user group and for fetching that group's
 * WebPush VapidDetails.
 */
using WebPush;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface IPushNotificationService
{
    Task SendNotification(int userGroupId, string title, string message, string tag);
    Task<VapidDetails> GetVapidDetails(int userGroupId);
}
