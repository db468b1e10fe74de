/*
 * Copies a BoxGroupUptimeSchedule entity into a response with its ids and the start-up and
 * shut-down times. The times stay in the same strings the entity stores.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupUptimeScheduleResponse
    {
        /// <summary>
        /// There is no parameterless constructor, so this type can only be built from an entity.
        /// </summary>
        public BoxGroupUptimeScheduleResponse(BoxGroupUptimeSchedule schedule)
        {
            BoxGroupUptimeScheduleId = schedule.BoxGroupUptimeScheduleId;
            BoxGroupId = schedule.BoxGroupId;
            StartUpTimes = schedule.StartUpTimes;
            ShutDownTimes = schedule.ShutDownTimes;
        }

        public int BoxGroupUptimeScheduleId { get; set; }
        public int BoxGroupId { get; set; }
        public string StartUpTimes { get; set; }
        public string ShutDownTimes { get; set; }
    }
}
