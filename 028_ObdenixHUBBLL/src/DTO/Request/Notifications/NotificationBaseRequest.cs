/*
 * Base request with an optional notification id that is null when none is given.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications
{
	public class NotificationBaseRequest
	{
		public int? NotificationID { get; set; }

	}
}
