/*
 * Request for the uptime schedules of box group BoxGroupId.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box
{
    public class BoxScheduleGetRequest
    {
        public int BoxGroupId { get; set; }
    }
}
