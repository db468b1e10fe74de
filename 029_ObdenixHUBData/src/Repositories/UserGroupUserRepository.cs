/*
 * Answers membership questions over UserGroupUser rows through the generic Repository base:
 * whether a given user belongs to a given group, and which group a user belongs to.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Data.Models;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories;

public class UserGroupUserRepository : Repository<UserGroupUser>
{
    public UserGroupUserRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }

    /// <summary>
    /// True when at least one row pairs this group id with this user id.
    /// </summary>
    public async Task<bool> IsUserInGroup(int userGroup, int userId)
    {
        return await this.AnyAsync(u => u.UserGroupId == userGroup && u.UserId == userId);
    }

    public async Task<UserGroup> GetUserGroupByUserId(int userId)
    {
        var user = await this.FirstOrDefaultAsync(x => x.UserId == userId, x => x.UserGroup);
        // A user with no membership row has no group.
        return user?.UserGroup;
    }
}
