using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    // Service for box group uptime schedule
    public interface IBoxGroupUptimeScheduleService
    {   
        // Get box group uptime schedules
        Task<ResponseResult> GetUptimeSchedule(int boxGroupId); 
        
        // Update box group uptime schedule
        Task<ResponseResult> UpdateUptimeSchedule(int scheduleId, string startUpTimes, string shutDownTimes);

        // Delete uptime schedule
        Task<ResponseResult> DeleteUptimeSchedule(int scheduleId);
        
        // Add uptime schedule
        Task<ResponseResult> AddUptimeSchedule(int boxGroupId, string startUpTimes, string shutDownTimes);     
    }
}
