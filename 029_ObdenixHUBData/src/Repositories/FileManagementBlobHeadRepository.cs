/*
 * Reads and edits FileManagementBlobHead rows through EF Core's Entities set and Context. Each row
 * is a file or directory entry addressed by a Path prefix plus a Filename. Lookups match an id or
 * an exact path and filename. Listings match a Path equal to, or starting with, a prefix, and can
 * also filter on a group's access rights, the directory flag or a file type. Removing, moving or
 * renaming a directory also touches every row whose Path starts with that directory's Path +
 * Filename + "/". These edits only mark entity state on the context, so a save on that context
 * must follow for them to reach the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class FileManagementBlobHeadRepository : Repository<FileManagementBlobHead>
    {
        public FileManagementBlobHeadRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        /// <summary>
        /// Runs the same query as GetByIdAsync and yields null when no row has this id.
        /// </summary>
        public Task<FileManagementBlobHead> GetAsync(long id)
        {
            return Entities.FirstOrDefaultAsync(b => b.FileManagementBlobHeadId == id);
        }

        public Task<FileManagementBlobHead> GetByIdAsync(long id)
        {
            return Entities.FirstOrDefaultAsync(b => b.FileManagementBlobHeadId == id);
        }

        public Task<FileManagementBlobHead> GetByLocationAsync(string path, string filename)
        {
            return Entities.FirstOrDefaultAsync(b => b.Path == path && b.Filename == filename);
        }

        public Task<FileManagementBlobHead> GetBlobHeadWithAccessRightsAsync(string path)
        {
            // No separator is inserted between Path and Filename, so a head with Path "/docs/" and
            // Filename "a.txt" matches only the argument "/docs/a.txt".
            return Entities
                .Include(b => b.AccessRights)
                .FirstOrDefaultAsync(b => path == b.Path + b.Filename);
        }

        public Task<FileManagementBlobHead> GetBlobHeadWithVersionsAsync(string path, string filename)
        {
            return Entities
                .Include(b => b.Versions)
                .FirstOrDefaultAsync(b => b.Path == path && b.Filename == filename);
        }

        public Task<FileManagementBlobHead?> GetBlobHeadWithVersionsAsync(long headId)
        {
            return Entities
                .Include(b => b.Versions)
                .FirstOrDefaultAsync(b => b.FileManagementBlobHeadId == headId);
        }

        public Task<FileManagementBlobHead> GetBlobHeadWithActiveVersionAsync(string path, string filename)
        {
            // The filtered Include loads only the versions whose IsActive is set. The head is
            // still returned when none are active, just without any versions loaded.
            return Entities
                .Include(b => b.Versions.Where(v => v.IsActive))
                .FirstOrDefaultAsync(b => b.Path == path && b.Filename == filename);
        }

        public Task<List<FileManagementBlobHead>> ListDirectoryAsync(string prefix)
        {
            // Exact equality returns only the direct children of the prefix, unlike the StartsWith
            // listings that reach every depth.
            return Entities
                .Where(b => b.Path == prefix)
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListDirectoriesAsync(string prefix = "/")
        {
            // With the default "/" prefix this returns directory entries at any depth.
            return Entities
                .Where(b => b.Path.StartsWith(prefix) && b.IsDirectory)
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAllSubdirectoriesWithVersionsAsync(string prefix)
        {
            return Entities
                .Where(b => b.Path.StartsWith(prefix))
                .Include(b => b.Versions)
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAllSubdirectoriesAsync(string prefix)
        {
            return Entities
                .Where(b => b.Path.StartsWith(prefix))
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAllAccessableSubdirectoriesAsync(string prefix, int groupId)
        {
            // Keeps a head only when at least one of its access rights names the group. The
            // Include still loads all of that head's access rights, not only the matching one.
            return Entities
                .Include(b => b.AccessRights)
                .Where(b => b.Path.StartsWith(prefix) && b.AccessRights.Any(a =>  a.UserGroupId == groupId))
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAccessableBlobHeadsAsync(string prefix, int groupId)
        {
            return Entities
                .Include(b => b.AccessRights)
                .Where(b => b.Path == prefix && b.AccessRights.Any(a => a.UserGroupId == groupId))
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAccessableDirectoriesAsync(int groupId, string prefix = "/")
        {
            return Entities
                .Include(b => b.AccessRights)
                .Where(b => b.Path.StartsWith(prefix) && b.IsDirectory && b.AccessRights.Any(a => a.UserGroupId == groupId))
                .ToListAsync();
        }

        public Task<List<FileManagementBlobHead>> ListAllAccessablePbmxFilesAsync(int groupId, string prefix = "/")
        {
            // Combines the prefix match, the group access check and a FileType equal to ".pbmx".
            return Entities
                .Include(b => b.AccessRights)
                .Where(b => b.Path.StartsWith(prefix) && b.AccessRights.Any(a => a.UserGroupId == groupId) && b.FileType == ".pbmx")
                .ToListAsync();
        }

        public async Task<List<FileManagementBlobHead>> SearchAsync(string prefix, string searchString, bool caseSensitive)
        {
            // The filename filter below runs in memory on the already loaded list, so every head
            // under the prefix is fetched first. "*" is stripped from the search string, so
            // "*.txt" looks for ".txt" anywhere in the name. A search string that is empty after
            // stripping matches every name.
            var comparison = caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;

            return (await Entities
                    .Where(b => b.Path.StartsWith(prefix))
                    .ToListAsync())
                .Where(b => b.Filename.Contains(searchString.Replace("*", ""), comparison))
                .ToList();
        }

        public async Task<List<FileManagementBlobHead>> SearchAccessableBlobHeadsAsync(string prefix, int userGroupId, string searchString, bool caseSensitive)
        {
            var comparison = caseSensitive ? StringComparison.CurrentCulture :StringComparison.CurrentCultureIgnoreCase;

            // Uses the same in-memory filename filter as SearchAsync, applied after the database
            // has filtered on prefix and group access.
            return (await Entities
                    .Include(b => b.AccessRights)
                    .Where(b => b.Path.StartsWith(prefix) && b.AccessRights.Any(a => a.UserGroupId == userGroupId))
                    .ToListAsync())
                .Where(b => b.Filename.Contains(searchString.Replace("*", ""), comparison))
                .ToList();
        }
        

        public async Task<FileManagementBlobHead> RemoveByLocationAsync(string path, string filename)
        {
            var blobHead = await Entities.FirstOrDefaultAsync(b => b.Path == path && b.Filename == filename);

            if (blobHead.IsDirectory)
            {
                // Descendants are found through the directory's own full path plus "/". For
                // example, Path "/a/" and Filename "b" selects every head whose Path starts with
                // "/a/b/", which covers all nested levels.
                var list = await Entities.Where(b => b.Path.StartsWith(path + filename + "/")).ToListAsync();
                foreach (var item in list)
                {
                    Context.FileManagementBlobHeads.Remove(item);
                }
            }

            // The directory itself is removed after its descendants, and the entity returned is
            // the one now marked for deletion.
            Context.FileManagementBlobHeads.Remove(blobHead);
            return blobHead;
        }

        public async Task<FileManagementBlobHead> RemoveByIdAsync(long headId)
        {
            var blobHead = await Entities.FirstOrDefaultAsync(b => b.FileManagementBlobHeadId == headId);

            if (blobHead.IsDirectory)
            {
                // Uses the same descendant prefix rule as RemoveByLocationAsync, marked for
                // deletion in a single RemoveRange call.
                var list = await Entities.Where(b => b.Path.StartsWith(blobHead.Path + blobHead.Filename + "/")).ToListAsync();
                Entities.RemoveRange(list);
            }

            Context.FileManagementBlobHeads.Remove(blobHead);
            return blobHead;
        }


        public async Task<FileManagementBlobHead> MoveLocationAsync(FileManagementBlobHead head, string destination)
        {
            if (head.IsDirectory)
            {
                // The descendants are rewritten while head.Path still holds the old value, because
                // both the prefix and the Substring offset depend on it. Assigning the destination
                // before this loop would break both.
                var list = await Entities.Where(b => b.Path.StartsWith(head.Path + head.Filename + "/")).ToListAsync();
             
                foreach (var item in list)
                {
                    // Keeps everything after the old head.Path. With head Path "/a/", Filename "b"
                    // and destination "/x/", the child Path "/a/b/c/" becomes "/x/" + "b/c/" =
                    // "/x/b/c/".
                    item.Path = destination + item.Path.Substring(head.Path.Length);
                    Context.FileManagementBlobHeads.Update(item);
                }
            }

            head.Path = destination;
            Context.FileManagementBlobHeads.Update(head);

            return head;
        }


        public async Task<FileManagementBlobHead> RenameAsync(string path, string name, string newName)
        {
            var blobHead = await Entities.FirstOrDefaultAsync(b => b.Path == path && b.Filename == name);

            if (blobHead.IsDirectory)
            {
                var list = await Entities.Where(b => b.Path.StartsWith(path + name + "/")).ToListAsync();

                foreach (var item in list)
                {                  
                    // Replaces the old name segment. With path "/a/", name "old" and newName
                    // "new", the offset is "/a/old".Length = 6, so "/a/old/c/" becomes "/a/new" +
                    // "/c/" = "/a/new/c/".
                    item.Path = path + newName + item.Path.Substring((path + name).Length);
                    Context.FileManagementBlobHeads.Update(item);
                }
            }

            blobHead.Path = path;
            blobHead.Filename = newName;
            Context.FileManagementBlobHeads.Update(blobHead);

            return blobHead;
        }


        public Task<long> SumTotalActiveVersionSizeAsync()
        {
            // Sums the Size column of every head, directories included. Each value is cast to long
            // first, so the sum is computed as a long.
            return Entities
                .Select(b => (long)b.Size)
                .SumAsync();
        }


        public Task<long> SumSizeAsync(List<string> fullPaths, bool activeOnly)
        {
            if (activeOnly)
            {
                // A head qualifies when its Path starts with any given path, or when Path +
                // Filename equals one of them. So "/a/b/" takes everything beneath it, and
                // "/a/b.txt" takes that one file. Directory entries are excluded. When activeOnly
                // is set, the head's own Size is summed.
                return Entities
                    .Where(b => (fullPaths.Any(p => b.Path.StartsWith(p)) || fullPaths.Contains(b.Path + b.Filename)) && b.IsDirectory == false)
                    .Select(b => (long)b.Size)
                    .SumAsync();
            }

            // Otherwise the sizes of all versions of the qualifying heads are summed.
            return Entities
                .Where(b => (fullPaths.Any(p => b.Path.StartsWith(p))  || fullPaths.Contains(b.Path + b.Filename)) && b.IsDirectory == false)
                .SelectMany(b => b.Versions)
                .Select(v => (long)v.Size)
                .SumAsync();
        }


        public Task<int> SumFilesAsync(List<string> fullPaths)
        {
            // Uses the same matching rule as SumSizeAsync and counts the files rather than summing
            // sizes.
            return Entities
                .Where(b => (fullPaths.Any(p => b.Path.StartsWith(p)) || fullPaths.Contains(b.Path + b.Filename)) && b.IsDirectory == false)
                .CountAsync();

        }


        public Task<long> SumTotalSizeAsync()
        {
            // Sums the Size of every version of every head, regardless of path or active state.
            return Entities
                .Include(b => b.Versions)
                .SelectMany(b => b.Versions)
                .Select(v => (long)v.Size)
                .SumAsync();
        }
    }
}
