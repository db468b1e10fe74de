/*
 * Queries stored blob versions, each tied to a blob head by FileManagementBlobHeadId, through the
 * base repository's Entities set and the shared Context. Single versions are found by id, by
 * active flag, by content hash within a head, or as the newest of a head. The neighbour lookups
 * first load the reference version by id, then search the head's Versions by the numeric Version
 * field.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class FileManagementBlobRepository : Repository<FileManagementBlob>
{
    public FileManagementBlobRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }

    /// <summary>
    /// If several versions of the head are active, which one comes back is not fixed, since no
    /// ordering is applied.
    /// </summary>
    public Task<FileManagementBlob?> GetByBlobHeadIdAsync(long blobHeadId)
    {
        return Entities.FirstOrDefaultAsync(b => b.FileManagementBlobHeadId == blobHeadId && b.IsActive);
    }

    public Task<List<FileManagementBlob>> GetBlobVersionsByBlobHeadIdAsync(long blobHeadId)
    {
        return Entities.Where(b => b.FileManagementBlobHeadId == blobHeadId).ToListAsync();
    }

    public Task<FileManagementBlob?> GetAsync(long blobId)
    {
        return Entities.FirstOrDefaultAsync(b => b.FileManagementBlobId == blobId);
    }

    public Task<FileManagementBlob?> GetByContentHashAsync(byte[] hash, long blobHeadId)
    {
        return Entities.FirstOrDefaultAsync(b => b.ContentHash == hash && b.FileManagementBlobHeadId == blobHeadId);
    }

    public Task<FileManagementBlob?> GetNewestVersionAsync(long blobHeadId)
    {
        return Entities.Where(v => v.FileManagementBlobHeadId == blobHeadId).OrderByDescending(v => v.Version).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gives the highest Version below the reference: with versions 1, 3, 7 and blobId at 7 it
    /// returns 3, and null when no lower version exists.
    /// </summary>
    public async Task<FileManagementBlob?> GetPredecessorVersionAsync(long blobHeadId, long blobId)
    {
        var blob = await Entities.FirstOrDefaultAsync(b => b.FileManagementBlobId == blobId);
        return await Context.FileManagementBlobHeads
            .Include(h => h.Versions)
            .Where(h => h.FileManagementBlobHeadId == blobHeadId)
            .SelectMany(h => h.Versions)
            .Where(v => v.Version < blob.Version)
            .OrderByDescending(v => v.Version)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Ascending order picks the lowest Version above the reference, so 3 among 1, 3, 7 yields 7.
    /// </summary>
    public async Task<FileManagementBlob?> GetSuccessorVersionAsync(long blobHeadId, long blobId)
    {
        var blob = await Entities.FirstOrDefaultAsync(b => b.FileManagementBlobId == blobId);
        return await Context.FileManagementBlobHeads
            .Include(h => h.Versions)
            .Where(h => h.FileManagementBlobHeadId == blobHeadId)
            .SelectMany(h => h.Versions)
            .Where(v => v.Version > blob.Version)
            .OrderBy(v => v.Version)
            .FirstOrDefaultAsync();
    }
}
