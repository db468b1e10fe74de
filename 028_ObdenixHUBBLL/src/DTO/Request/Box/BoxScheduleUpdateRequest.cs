/*
 * Replaces the start-up and shut-down time strings of the uptime schedule entry with this id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box
{
    public class BoxScheduleUpdateRequest
    {
        public int BoxGroupUptimeScheduleId { get; set; }
        public string StartUpTimes { get; set; }
        public string ShutDownTimes { get; set; }
    }
}
