/*
 * Asks for one page of notifications by page index and page size.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications;

    public class NotificationPageDataRequest
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

    }
