/*
 * Exposes TestSyncSchedule entities through the generic Repository base, adding no members beyond
 * passing the context.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class TestSyncScheduleRepository : Repository<TestSyncSchedule>
    {
        public TestSyncScheduleRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            
        }
    }
}
