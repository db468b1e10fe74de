/*
 * Checks whether the current user may join live updates for given boxes: it finds the user's user
 * group, then requires each requested box to be linked to that group.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.SignalR.Services.Box;

internal class SignalrBoxValidationService : ISignalrBoxValidationService
{
    private readonly IObdenixHUBDatabase _db;
    private readonly IAuthSessionService _authSessionService;

    public SignalrBoxValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        _db = obdenixDatabase;
        _authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToBoxesUpdates(List<int> boxIds)
    {
        var currentUserGroup = await _db.UserGroupUserRepository.GetUserGroupByUserId(_authSessionService.UserID);
        if (currentUserGroup == null)
        {
            return false;
        }
        var boxGroups = await _db.UserGroupBoxRepository.FindAsync(b => boxIds.Contains(b.BoxId) && b.UserGroupId == currentUserGroup.UserGroupId);
        var validBoxIds = boxGroups.Select(b => b.BoxId).ToList();
        // All() over an empty list is true, so no box IDs means access; e.g. IDs [3,5] with only 3
        // linked gives false.
        return boxIds.All(id => validBoxIds.Contains(id));
    }
}
