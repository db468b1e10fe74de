using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.Notifications
{
    /// <summary>
    /// API response object to transport the notifications overview page data.
    /// </summary>
    public class NotificationPageResponse
    {
        /// <summary>
        /// The list of unresolved notifications.
        /// </summary>
        public List<NotificationItemResponse> Notifications { get; set; }

        /// <summary>
        /// The list of resolved notifications.
        /// </summary>
        public List<NotificationItemResponse> SolvedNotifications { get; set; }

        /// <summary>
        /// The email notification configuration per user group.
        /// </summary>
        public List<EmailNotificationSettingResponse> EmailNotificationSettings { get; set; }

        /// <summary>
        /// Number of data lines in the list
        /// </summary>
        public int RowsCount { get; set; }
    }
}
