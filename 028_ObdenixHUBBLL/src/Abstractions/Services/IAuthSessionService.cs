/*
 * Exposes the current session's identifiers and the calls to start, extend or end it, or to set
 * its user and organization.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface IAuthSessionService
{
    long SessionID { get; }
    int UserID { get; }
    string UserName { get; }
    public int? OrganizationID { get; }
    Task NewAsync(int userId, string userName);
    Task ExtendAsyncAsync();
    Task LogoutAsync();
    void SetUserAndOrg(int userId, int orgId);
}
