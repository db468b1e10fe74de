/*
 * Carries one email notification setting: its id, the email address and whether it is enabled.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications
{
    public class EmailNotificationSettingRequest
    {
        public int EmailNotificationSettingId { get; set; }
        public string EmailAddress { get; set; }
        public bool IsEnabled { get; set; }
    }
}
