/*
 * Shapes the alert reply: notifications and solved notifications in separate lists plus the email
 * notification settings, each notification giving its box name, priority, solved flag and creation
 * time.
 */
using Obdenix.HUB.BLL.DTO.Response.Notifications;

namespace Obdenix.HUB.Public.Api.Models.Responses.Alert
{
  public class AlertsResponse
  {
    public List<AlertNotificationItemResponse> Notifications { get; set; }

    public List<AlertNotificationItemResponse> SolvedNotifications { get; set; }

    public List<EmailNotificationSettingResponse> EmailNotificationSettings { get; set; }
  }

  public class AlertNotificationItemResponse
  {
    public int NotificationID { get; set; }

    public string Description { get; set; }

    public int Priority { get; set; }

    public string BoxName { get; set; }

    public bool Solved { get; set; }

    public DateTime CreateTime { get; set; }
  }
}
