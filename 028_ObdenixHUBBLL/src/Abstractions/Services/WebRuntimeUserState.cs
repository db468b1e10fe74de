/*
 * Carries an immutable snapshot of a web runtime user and the outcome of a login attempt. A login
 * counts as successful only when no error is set and a user is present.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public sealed class WebRuntimeUserState(int userId, string userName, string tokenKey, bool isLicensed, bool isMappedToInstance)
    {
        public int UserId { get; } = userId;
        public string? UserName { get; } = userName;
        public string? TokenKey { get; } = tokenKey;
        public bool IsLicensed { get; } = isLicensed;
        public bool IsMappedToInstance { get; } = isMappedToInstance;
        /// <summary>
        /// A user who is licensed but not mapped to this instance, or mapped but unlicensed, is not
        /// entitled.
        /// </summary>
        public bool IsEntitled => IsLicensed && IsMappedToInstance;
    }

    public sealed class WebRuntimeUserLoginResult
    {
        public WebRuntimeUserLoginError Error { get; init; } = WebRuntimeUserLoginError.None;
        public WebRuntimeUserState? User { get; init; }
        public bool Succeeded => Error == WebRuntimeUserLoginError.None && User != null;
    }
}
