using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class UserRepository : Repository<User>
    {
        public UserRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        /// <summary>
        /// Tracked, unlike the Link variant, so loaded users can be changed and saved through the
        /// same context.
        /// </summary>
        public Task<List<User>> GetAllUsersAsync()
        {
            return Entities
                .Include(p => p.UserGroupUsers)
                .ThenInclude(p => p.UserGroup)
                .ToListAsync();
        }

        /// <summary>
        /// All users with their groups, untracked and ordered by name.
        /// </summary>
        public Task<List<User>> GetObdenixLinkUsersAsync()
        {
            return Entities
                .Include(p => p.UserGroupUsers)
                .ThenInclude(p => p.UserGroup)
                .AsNoTracking()
                .OrderBy(p => p.UserName)
                .ToListAsync();
        }

        /// <summary>
        /// Latest activity per user: the newest client connection or token
        /// last-seen time, whichever is later.
        /// </summary>
        public async Task<Dictionary<int, DateTime>> GetObdenixLinkLastSeenByUserAsync()
        {
            // Connections without a user are skipped so the grouping key can be a plain int.
            var fromConnections = await Context.ObdenixLinkClientConnections
                .Where(c => c.UserId != null)
                .GroupBy(c => c.UserId!.Value)
                .Select(g => new { UserId = g.Key, LastSeen = g.Max(c => c.ConnectedAt) })
                .ToListAsync();

            // Merge in the last-seen time stored with the user's tokens,
            // keeping the later value per user.
            var fromTokens = await Context.ObdenixLinkUserTokens
                .GroupBy(t => t.UserId)
                .Select(g => new { UserId = g.Key, LastSeen = g.Max(t => t.LastSeen) })
                .ToListAsync();

            var most = new Dictionary<int, DateTime>();
            // A user present in both sources gets the later of the two times; a user in neither is
            // absent from the result, not mapped to a default.
            foreach (var row in fromConnections.Concat(fromTokens))
            {
                if (!most.TryGetValue(row.UserId, out var existing) || row.LastSeen > existing)
                    most[row.UserId] = row.LastSeen;
            }
            return most;
        }

        /// <summary>
        /// Number of users with an active Link license.
        /// </summary>
        public Task<int> CountObdenixLinkLicensedAsync()
        {
            return Context.Users.CountAsync(u => u.IsObdenixLinkUserLicensed);
        }

        /// <summary>
        /// UserIds with an active Link license.
        /// </summary>
        public Task<List<int>> GetObdenixLinkLicensedUserIdsAsync()
        {
            return Context.Users
                .Where(u => u.IsObdenixLinkUserLicensed)
                .Select(u => u.UserId)
                .ToListAsync();
        }

        /// <summary>
        /// Sets a user's Link license and stamps/clears the assignment
        /// timestamp. Returns false if no such user.
        /// </summary>
        public async Task<bool> SetObdenixLinkLicensedAsync(int userId, bool licensed)
        {
            // The change is only tracked here; nothing is written until the caller saves the
            // context.
            User? user = await Context.Users.FirstOrDefaultAsync(u => u.UserId == userId);
            if (user == null)
            {
                return false;
            }

            user.IsObdenixLinkUserLicensed = licensed;
            // Revoking clears the timestamp, so a later re-licence stamps a fresh UTC time rather
            // than keeping the first one.
            user.ObdenixLinkUserLicensedAt = licensed ? DateTime.UtcNow : null;
            return true;
        }

        /// <summary>
        /// User → ProjectIds reached through the user's groups. Duplicates
        /// are removed in memory; users without any project are left out.
        /// </summary>
        public async Task<Dictionary<int, List<int>>> GetObdenixLinkProjectIdsByUserAsync()
        {
            var userProjectIds = await Context.Users
                .Select(u => new
                {
                    u.UserId,
                    Ids = u.UserGroupUsers.SelectMany(gu => gu.UserGroup
                            .UserGroupObdenixLinkProjects
                            .Select(m => m.ObdenixLinkProjectId))
                        .ToList()
                })
                .AsNoTracking()
                .ToListAsync();

            // Distinct runs after loading, so a project reached through two groups is listed once
            // per user; users whose groups reach no project get no key at all.
            return userProjectIds
                .Select(r => new { r.UserId, Ids = r.Ids.Distinct().ToList() })
                .Where(r => r.Ids.Count > 0)
                .ToDictionary(r => r.UserId, r => r.Ids);
        }

        /// <summary>
        /// Groups are not loaded here; UserGroupUsers stays unpopulated unless already tracked.
        /// </summary>
        public async Task<List<User>> GetAllAdminUsersAsync()
        {
            return await Entities
                .Where(u => u.UserGroupUsers.Any(g => g.UserGroup.UserGroupAccessRights.Any(ar => ar.AccessRightId == (int)AccessRightEnum.Admin)))
                .ToListAsync();
        }

        public Task<User?> GetUserAsync(int userId)
        {
            return Context.Users
                .Include(p => p.UserGroupUsers)
                .ThenInclude(p => p.UserGroup)
                .FirstOrDefaultAsync(p => p.UserId == userId);
        }
        /// <summary>
        /// Returns the group of the first membership loaded; with no ordering, which one that is
        /// for a user in several groups is not fixed by this query.
        /// </summary>
        public async Task<int> GetUserGroupIDAsync(int userId)
        {
            User? users = await Context.Users.Include(p => p.UserGroupUsers).FirstOrDefaultAsync(p => p.UserId == userId);
            
            // 0 when the user does not exist or belongs to no group.
            return users?.UserGroupUsers.FirstOrDefault()?.UserGroupId ?? 0;
        }

        public async Task<UserGroup?> GetUserGroupAsync(int userId)
        {
            User? users = await Context.Users
                .Include(p => p.UserGroupUsers)
                .ThenInclude(p => p.UserGroup)
                .FirstOrDefaultAsync(p => p.UserId == userId);
            
            // Null when the user does not exist or belongs to no group.
            return users?.UserGroupUsers.FirstOrDefault()?.UserGroup;
        }

        public async Task<bool> IsAdmin(int userId)
        {
            // Admins are the members of a group holding the administrator right (ID 1). False both
            // for a missing user and for a non-admin.
            return await Context.Users
                .AnyAsync(p => p.UserId == userId && p.UserGroupUsers.Any(g => g.UserGroup.UserGroupAccessRights.Any(ar => ar.AccessRightId == (int)AccessRightEnum.Admin)));
        }
    }
}
