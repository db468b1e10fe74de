/*
 * Reads and deletes the upload schedule records kept for each box, through the base repository's
 * Entities set. Lookups by box return the first match. Removal only marks the record and leaves
 * saving to the caller.
 */
namespace Obdenix.HUB.Data.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;
    using Models;

    public class BoxScheduledAppUploadRepository : Repository<BoxScheduledAppUpload>
    {
        public BoxScheduledAppUploadRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        public Task<BoxScheduledAppUpload> GetByBoxIdAsync(int boxId)
        {
            // Loads the linked box group in the same query, and returns null when the box has no
            // schedule.
            return Entities.Include(e => e.BoxGroup).FirstOrDefaultAsync(e => e.BoxId == boxId);
        }

        public Task<List<BoxScheduledAppUpload>> GetBoxGroupUploadSchedules(int boxGroupId)
        {
            return Entities.Where(e => e.BoxGroupId == boxGroupId).ToListAsync();
        }

        public async Task RemoveIfExists(int boxId)
        {
            var scheduledAppUpload = await Entities.FirstOrDefaultAsync(e => e.BoxId == boxId);
            if (scheduledAppUpload != null)
            {
                Entities.Remove(scheduledAppUpload);
            }
        }
    }
}
