/*
 * Decides whether the signed-in user may join live variable updates for a user group by loading
 * that user's user-group membership and comparing its group id with the requested one.
 */
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.SignalR.Services.Variable;

internal class SignalrVariableValidationService : ISignalrVariableValidationService
{
    private readonly IObdenixHUBDatabase obdenixDatabase;
    private readonly IAuthSessionService authSessionService;

    public SignalrVariableValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        this.obdenixDatabase = obdenixDatabase;
        this.authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToUserGroupVariablesUpdates(int userGroupId)
    {
        var userGroupUser = await this.obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(this.authSessionService.UserID);
        
        // A user with no membership yields null, and null never equals an int, so the answer is
        // false.
        return userGroupUser?.UserGroupId == userGroupId;
    }
}
