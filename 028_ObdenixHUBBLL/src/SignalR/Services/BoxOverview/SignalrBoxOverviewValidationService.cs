/*
 * Lets the current user join box overview updates only for their own user group, found by their
 * user ID.
 */
#nullable enable
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.SignalR.Services.BoxOverview;

internal class SignalrBoxOverviewValidationService : ISignalrBoxOverviewValidationService
{
    private readonly IObdenixHUBDatabase _db;
    private readonly IAuthSessionService _authSessionService;

    public SignalrBoxOverviewValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        _db = obdenixDatabase;
        _authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToBoxOverviewUpdates(int userGroupId)
    {
        var userGroupUser = await _db.UserGroupUserRepository.GetUserGroupByUserId(_authSessionService.UserID);
        // A user with no group yields null, which never equals an int, so the result is false.
        return userGroupUser?.UserGroupId == userGroupId;
    }
}
