/*
 * Contract for sending one stored notification, identified only by its integer id.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface INotificationMessageService
{
    Task SendNotification(int notificationId);
}
