/*
 * Reads and rewrites the links between user groups and boxes, looking them up by id, by box and
 * group pair, or by box permission ids.
 */
using Microsoft.EntityFrameworkCore;

using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class UserGroupBoxRepository(ObdenixHubDataBaseContext context) : Repository<UserGroupBox>(context)
{
    public Task<UserGroupBox?> GetUserGroupBoxAsync(int userGroupBoxId)
    {
        return Context.UserGroupBoxes.FirstOrDefaultAsync(b => b.UserGroupBoxId == userGroupBoxId);
    }

    public Task<UserGroupBox?> GetUserGroupBoxAsync(int boxId, int groupId)
    {
        return Entities.FirstOrDefaultAsync(b => b.UserGroupId == groupId && b.BoxId == boxId);
    }

    public Task<List<UserGroupBox>> GetUserGroupBoxesAsync(List<int> permissionIds)
    {
        // An empty permissionIds list gives an empty result, and BoxPermission is loaded with each
        // row.
        return Context.UserGroupBoxes.Where(b => permissionIds.Contains(b.BoxPermission.BoxPermissionId)).Include(b => b.BoxPermission).ToListAsync();
    }

    public void UpdateUserGroupBoxEncryption()
    {
        // Loads every row synchronously, and UpdateRange marks each one Modified, so SaveChanges
        // writes all columns of all rows.
        var userGroupBoxes = Context.UserGroupBoxes.ToList();
        Context.UserGroupBoxes.UpdateRange(userGroupBoxes);
        Context.SaveChanges();
    }
}
