/*
 * Reads and deletes box group update history entries for one user group, matched on UserGroupId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class BoxGroupUpdateHistoryRepository : Repository<BoxGroupUpdateHistoryEntry>
{
    public BoxGroupUpdateHistoryRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {

    }

    public async Task<List<BoxGroupUpdateHistoryEntry>> GetUserGroupUpdatesHistoryAsync(int groupId)
    {
        // Include loads each entry's BoxGroup along with it.
        return await Context.BoxGroupScheduledUpdateHistory.Where(b => b.UserGroupId == groupId).Include(b => b.BoxGroup).ToListAsync();
    }

    public async Task DeleteUserGroupUpdatesHistoryAsync(int groupId)
    {
        // Removals are only staged; the caller must save for the rows to be deleted. No matching
        // rows means nothing is removed.
        var updatesToRemove = await Context.BoxGroupScheduledUpdateHistory.Where(b => b.UserGroupId == groupId).ToListAsync();
        foreach (var u in updatesToRemove)
        {
            Context.BoxGroupScheduledUpdateHistory.Remove(u);
        }
    }
}
