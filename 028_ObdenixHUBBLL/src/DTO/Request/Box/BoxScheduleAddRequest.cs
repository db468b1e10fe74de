/*
 * Start-up and shut-down times for box group BoxGroupId, each passed as a single string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box
{
    public class BoxScheduleAddRequest
    {
        public int BoxGroupId { get; set; }
        public string StartUpTimes { get; set; }
        public string ShutDownTimes { get; set; }
    }
}
