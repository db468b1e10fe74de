/*
 * Request naming, by its id, the uptime schedule entry to delete.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box
{
    public class BoxScheduleDeleteRequest
    {
        public int BoxGroupUptimeScheduleId { get; set; }
    }
}
