/*
 * Answers permission questions by linking users, user groups and access rights through the
 * UserGroupUsers and UserGroupAccessRights join tables of the shared context. Each method runs its
 * own separate query, so no call order is needed, and GetAccessRightNamesByUserId just forwards to
 * GetAccessRightsByUserId. The admin checks compare against the Admin value of AccessRightEnum
 * cast to int, while HasUserAccessRight matches a right by its Name.
 */
using Microsoft.EntityFrameworkCore;

using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class UserGroupAccessRightRepository(ObdenixHubDataBaseContext context) : Repository<UserGroupAccessRight>(context)
{
    /// <summary>
    /// Returns null when no group holds the admin right; with no ordering, which group comes first
    /// when several qualify is left to the database.
    /// </summary>
    public async Task<UserGroup> GetAdminUserGroup()
    {
        // group where the group has the AdminRight (Id 1)
        UserGroup ret = await Context.UserGroups.Join(Context.UserGroupAccessRights, ug => ug.UserGroupId, ugar => ugar.UserGroupId, (ug, ugar) => new { ug, ugar })
            .Where(g => g.ugar.AccessRightId == (int)AccessRightEnum.Admin).Select(h => h.ug).Distinct().FirstOrDefaultAsync();

        return ret;
    }

    /// <summary>
    /// True as soon as any group the user belongs to grants Admin; an unknown userId gives false.
    /// </summary>
    public async Task<bool> IsUserInAdminGroup(int userId)
    {
        // user referenced in the admin group
        return await (from g in Context.Users
                      from al in g.UserGroupUsers
                      where al.UserGroup.UserGroupAccessRights.Any(ar => ar.AccessRight.AccessRightId == (int)AccessRightEnum.Admin) && g.UserId == userId
                      select g).AnyAsync();
    }

    public async Task<List<UserGroupAccessRight>> GetUserGroupRightAccess(int userId)
    {
        // Each matching group-right row comes back once, since membership is tested with Any
        // rather than a join.
        return await Context.UserGroupAccessRights.Where(u => u.UserGroup.UserGroupUsers.Any(a => a.UserId == userId)).ToListAsync();
    }

    public async Task<List<AccessRight>> GetAccessRightNamesByUserId(int userId)
    {
        var userAccessRights = await GetAccessRightsByUserId(userId);
        return userAccessRights;
    }

    public async Task<List<AccessRight>> GetAccessRights()
    {
        // AsNoTracking means edits made to these entities are not saved by this context.
        var accessRights = await Context.AccessRights.AsNoTracking().ToListAsync();
        return accessRights;
    }

    public async Task<bool> HasUserAccessRight(int userId, string accessRightName)
    {
        var permission = await (from t in Context.UserGroupAccessRights
                                where (from h in Context.UserGroupUsers
                                       where h.UserId == userId && t.UserGroupId == h.UserGroupId
                                       select h).Any()
                                where (from i in Context.AccessRights
                                       where accessRightName == i.Name && t.AccessRightId == i.AccessRightId
                                       select i).Any()
                                select t).AnyAsync();

        return permission;
    }

    /// <summary>
    /// The triple cross join yields a right once per granting group, so a user in two groups that
    /// both grant the same right gets it twice.
    /// </summary>
    public async Task<List<AccessRight>> GetAccessRightsByUserId(int userId) => await (from ar in Context.AccessRights
                                                                                       from uga in Context.UserGroupAccessRights
                                                                                       from ua in Context.UserGroupUsers
                                                                                       where ar.AccessRightId == uga.AccessRightId && uga.UserGroupId == ua.UserGroupId && ua.UserId == userId
                                                                                       select ar
                                                                               ).ToListAsync();
}
