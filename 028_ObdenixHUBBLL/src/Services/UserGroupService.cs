/*
 * Looks up a user group by id through the database's user group repository and returns its key,
 * throwing when no group matches.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.Services;

public class UserGroupService : IUserGroupService
{
    private readonly IObdenixHUBDatabase _obdenixDatabase;
    
    public UserGroupService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        _obdenixDatabase = obdenixDatabase;
    }

    public async Task<string> GetUserGroupKey(int userGroupId)
    {
        var userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupId);

        // An unknown id raises a plain Exception instead of returning null, so callers must catch
        // it.
        if (userGroup is null)
        {
            throw new Exception("User group has not been found");
        }
        
        return userGroup.Key;
    }
}
