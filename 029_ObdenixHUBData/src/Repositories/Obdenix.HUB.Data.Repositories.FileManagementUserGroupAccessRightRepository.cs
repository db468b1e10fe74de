/*
 * Reads group access rights on blob heads, either as plain rows filtered by head or as heads
 * loaded with their AccessRights and each right's UserGroup. Heads are looked up by path and
 * filename, by id, or by path prefix. The parent-folder query derives a folder's own head entry
 * from a path string.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class FileManagementUserGroupAccessRightRepository : Repository<FileManagementUserGroupAccessRight>
{
    public FileManagementUserGroupAccessRightRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }

    public Task<FileManagementUserGroupAccessRight?> GetByBlobHeadIdAsync(long blobHeadId, int groupId)
    {
        return Entities.FirstOrDefaultAsync(a => a.FileManagementBlobHeadId == blobHeadId && a.UserGroupId == groupId);
    }

    public Task<List<FileManagementUserGroupAccessRight>> GetAllByBlobHeadIdAsync(long blobHeadId)
    {
        return Entities.Where(a => a.FileManagementBlobHeadId == blobHeadId).ToListAsync();
    }

    public Task<FileManagementBlobHead?> GetBlobHeadWithAccessRightsAsync(string path, string name)
    {
        return Context.FileManagementBlobHeads
            .Include(b => b.AccessRights)
            .ThenInclude(a => a.UserGroup)
            .Where(b => b.Path == path && b.Filename == name).FirstOrDefaultAsync();
    }

    public Task<FileManagementBlobHead?> GetBlobHeadWithAccessRightsAsync(long blobHeadId)
    {
        return Context.FileManagementBlobHeads
            .Include(b => b.AccessRights)
            .ThenInclude(a => a.UserGroup)
            .Where(b => b.FileManagementBlobHeadId == blobHeadId).FirstOrDefaultAsync();
    }

    /// <summary>
    /// StartsWith makes this a prefix match, so heads in all nested subfolders of path are
    /// included, not only direct children.
    /// </summary>
    public Task<List<FileManagementBlobHead>> GetBlobHeadsWithAccessRightsAsync(string path)
    {
        return Context.FileManagementBlobHeads
            .Include(b => b.AccessRights)
            .ThenInclude(a => a.UserGroup)
            .Where(b => b.Path.StartsWith(path)).ToListAsync();
    }

    /// <summary>
    /// Takes the segment before the last '/' as a folder name and the text up to the '/' before it
    /// as that folder's Path, then returns the rights of the matching head. Example: "a/b/c/" gives
    /// dirName "c" and newPath "a/b/", while "a/b/c" gives "b" and "a/". path must contain at least
    /// one '/'.
    /// </summary>
    public Task<List<FileManagementUserGroupAccessRight>> GetAboveFoldersAccessRightsAsync(string path)
    {
        string[] f = path.Split("/");
        string dirName = f[^2];
        string newPath = path.Remove(path.LastIndexOf('/'));
        newPath = newPath.Substring(0, newPath.LastIndexOf('/') + 1);

        return Context.FileManagementBlobHeads
            .Include(b => b.AccessRights)
            .Where(b => b.Path == newPath && b.Filename == dirName)
            .SelectMany(b => b.AccessRights)
            .ToListAsync();
    }
}
