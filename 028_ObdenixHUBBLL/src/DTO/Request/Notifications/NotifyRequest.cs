/*
 * Carries a notification from a box: its name, device id, description and an integer priority.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications;

public class NotifyRequest
{
	public string BoxName { get; set; }
	public string Description { get; set; }
	public int Priority { get; set; }
	public string BoxDeviceID { get; set; }


}
