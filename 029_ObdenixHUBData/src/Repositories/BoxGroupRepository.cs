/*
 * Reads box groups, their boxes and per-user box group preferences through the context's own sets
 * rather than the base entity set. Reads never save, but SetBoxGroupPreferencesAsync is an upsert
 * that saves at once, which also commits any other change pending on the same context.
 */
#region

using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

#endregion

namespace Obdenix.HUB.Data.Repositories;

public class BoxGroupRepository : Repository<BoxGroup>
{
    public BoxGroupRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {
    }


    public async Task<List<BoxGroup>> GetAllByUserAsync(int userId)
    {
        // get the group the user belongs to
        var userGroupUser = await Context.UserGroupUsers.FirstOrDefaultAsync(p => p.UserId == userId);
        // Only the first membership the query yields is used, so a user in several user groups
        // gets the box groups of just one of them.
        var userGroupId = userGroupUser?.UserGroupId;
        return await Context.BoxGroups.Where(p => p.UserGroupId == userGroupId).ToListAsync();
    }

    public async Task<List<UserGroupBox>> GetBoxGroupBoxesAsync(int boxGroupId)
    {
        // Include loads each row's Box with it, so callers can read box data without another
        // query.
        return await Context.UserGroupBoxes.Where(box => box.BoxGroupId == boxGroupId).Include(box => box.Box).ToListAsync();
    }

    public Task<UserGroupBox> GetUserGroupBoxAsync(int boxId, int boxGroupId)
    {
        return Context.UserGroupBoxes.FirstOrDefaultAsync(e => e.BoxGroupId == boxGroupId && e.BoxId == boxId);
    }

    /// <summary>
    /// Matches on user alone, so a user with preferences for several box groups gets whichever row
    /// the query yields first.
    /// </summary>
    public async Task<UserBoxGroupPreference> GetBoxGroupPreferencesAsync(int userId)
    {
        return await Context.UserBoxGroupPreferences.FirstOrDefaultAsync(p => p.UserId == userId);
    }

    public async Task<UserBoxGroupPreference> GetBoxGroupPreferencesAsync(int boxGroupId, int userId)
    {
        return await Context.UserBoxGroupPreferences.FirstOrDefaultAsync(p => p.BoxGroupId == boxGroupId && p.UserId == userId);
    }

    public async Task<UserBoxGroupPreference> SetBoxGroupPreferencesAsync(int boxGroupId, int userId, bool isExpanded)
    {
        var groupPreference = await Context.UserBoxGroupPreferences.FirstOrDefaultAsync(p => p.BoxGroupId == boxGroupId && p.UserId == userId);
        if (groupPreference != null)
        {
            groupPreference.GroupExpanded = isExpanded;
            Context.Update(groupPreference);
        }
        else
        {
            groupPreference = new UserBoxGroupPreference
            {
                BoxGroupId = boxGroupId,
                UserId = userId,
                GroupExpanded = isExpanded
            };
            await Context.AddAsync(groupPreference).ConfigureAwait(false);
        }
        await Context.SaveChangesAsync().ConfigureAwait(false);
        return groupPreference;
    }
}
