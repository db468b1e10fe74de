/*
 * Decides whether the signed-in user may join web runtime updates for a user group, using the same
 * membership comparison as the variable check.
 */
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;

internal class SignalrWebRuntimeValidationService : ISignalrWebRuntimeValidationService
{
    private readonly IObdenixHUBDatabase obdenixDatabase;
    private readonly IAuthSessionService authSessionService;

    public SignalrWebRuntimeValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        this.obdenixDatabase = obdenixDatabase;
        this.authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToWebRuntimesUpdates(int userGroupId)
    {
        var userGroupUser = await this.obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(this.authSessionService.UserID);
        
        // False when the user has no membership record or belongs to another group; true only for
        // an exact id match.
        return userGroupUser?.UserGroupId == userGroupId;
    }
}
