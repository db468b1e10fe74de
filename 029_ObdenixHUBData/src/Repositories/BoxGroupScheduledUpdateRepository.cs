/*
 * Repository for scheduled box group updates that can list those falling due.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class BoxGroupScheduledUpdateRepository : Repository<BoxGroupScheduledUpdate>
{
    public BoxGroupScheduledUpdateRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {
        
    }

    public async Task<List<BoxGroupScheduledUpdate>> GetTodaysScheduledUpdatesAsync()
    {
        var today = DateTime.UtcNow;
        // Returns every update at or before the current UTC time, not only today's, so past ones
        // stay listed while their rows remain.
        return await Context.BoxGroupScheduledUpdates.Where(u => u.DateTime <= today).ToListAsync();
    }
}
