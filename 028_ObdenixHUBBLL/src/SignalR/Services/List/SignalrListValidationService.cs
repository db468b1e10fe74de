/*
 * Permits joining a shared variable list's updates only when the repository returns that list for
 * the current user ID.
 */
#nullable enable
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BLL.SignalR.Services.List;

internal class SignalrListValidationService : ISignalrListValidationService
{
    private readonly IObdenixHUBDatabase _db;
    private readonly IAuthSessionService _authSessionService;

    public SignalrListValidationService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService)
    {
        _db = obdenixDatabase;
        _authSessionService = authSessionService;
    }

    public async Task<bool> CanCurrentUserJoinToListUpdates(int sharedVariableListId)
    {
        var list = await _db.SharedVariableListRepository.GetUserSharedVariableListAsync(sharedVariableListId, _authSessionService.UserID);
        // Access depends only on whether a list comes back; its contents are not checked, and null
        // refuses the join.
        return list != null;
    }
}
