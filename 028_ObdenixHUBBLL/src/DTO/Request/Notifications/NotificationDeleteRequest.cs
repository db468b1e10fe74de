/*
 * Adds a nullable solved flag to the inherited optional notification id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications;

public class NotificationDeleteRequest : NotificationBaseRequest
{
    public bool? Solved { get; set; }
}
