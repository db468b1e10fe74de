/*
 * Finds BoxGroupApplication rows by box group, lists those with UpdatePending set along with their
 * box group, and sets that flag on all rows tied to a blob head.
 */
#region

using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

#endregion

namespace Obdenix.HUB.Data.Repositories;

public class BoxGroupApplicationRepository : Repository<BoxGroupApplication>
{
    public BoxGroupApplicationRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }

    public Task<BoxGroupApplication> GetByBoxGroupId(int boxGroupId)
    {
        return Entities.FirstOrDefaultAsync(e => e.BoxGroupId == boxGroupId);
    }

    public Task<List<BoxGroupApplication>> GetPendingAppUploads()
    {
        return Entities.Where(e => e.UpdatePending).Include(e => e.BoxGroup).ToListAsync();
    }

    public async Task SetAppUploadsPendingByBlobHeadId(long blobHeadId)
    {
        // The flags are only staged in the context; the caller must save for them to persist.
        var entries = await Entities.Where(e => e.FileManagementBlobHeadId == blobHeadId).ToListAsync();
        entries.ForEach(e => e.UpdatePending = true);
        Entities.UpdateRange(entries);
    }
}
