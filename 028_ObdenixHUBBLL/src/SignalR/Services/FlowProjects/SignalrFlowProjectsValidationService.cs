/*
 * Grants the current user flow project updates only for the user group their user ID maps to.
 */
#nullable enable
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.SignalR.Services.FlowProjects;

internal class SignalrFlowProjectsValidationService : ISignalrFlowProjectsValidationService
{
    private readonly IObdenixHUBDatabase _db;
    private readonly IAuthSessionService _authSessionService;

    public SignalrFlowProjectsValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        _db = obdenixDatabase;
        _authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToFlowProjectsUpdates(int userGroupId)
    {
        var userGroupUser = await _db.UserGroupUserRepository.GetUserGroupByUserId(_authSessionService.UserID);
        // If the user has no group, the null-conditional gives null and the comparison is false,
        // so joining is refused.
        return userGroupUser?.UserGroupId == userGroupId;
    }
}
