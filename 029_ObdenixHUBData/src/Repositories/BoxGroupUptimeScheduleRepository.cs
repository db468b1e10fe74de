/*
 * Looks up box group uptime schedules by their own id or by box group id, and stages removal of
 * one by id.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class BoxGroupUptimeScheduleRepository : Repository<BoxGroupUptimeSchedule>
{
    public BoxGroupUptimeScheduleRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {
    }

    /// <summary>
    /// Returns null when no schedule has this id.
    /// </summary>
    public async Task<BoxGroupUptimeSchedule> GetScheduleById(int id)
    {
        return await Context.BoxGroupUptimeSchedules.FirstOrDefaultAsync(s => s.BoxGroupUptimeScheduleId == id);
    }
    /// <summary>
    /// If a box group has several schedules, only the first the query yields comes back; null if it
    /// has none.
    /// </summary>
    public async Task<BoxGroupUptimeSchedule> GetScheduleByBoxGroupId(int id)
    {
        return await Context.BoxGroupUptimeSchedules.FirstOrDefaultAsync(s => s.BoxGroupId == id);
    }
    /// <summary>
    /// Removal is only staged until SaveChanges. If no schedule has this id, nothing is
    /// removed.
    /// </summary>
    public async Task RemoveScheduleById(int id)
    {
        var schedule = await Context.BoxGroupUptimeSchedules.FirstOrDefaultAsync(s => s.BoxGroupUptimeScheduleId == id);
        if (schedule != null)
            Context.BoxGroupUptimeSchedules.Remove(schedule);
    }
}
