/*
 * Tracks clients of web runtime instances by resolving or enrolling devices from presented keys,
 * and resolving or logging in users per instance. It also records connects, disconnects and
 * denials. RecordConnectAsync yields a nullable long id, the same type RecordDisconnectAsync
 * accepts.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IWebRuntimeClientTrackingService
    {
        Task<WebRuntimeDeviceState> ResolveDeviceAsync(string presentedDeviceKey, string ipAddress, string userAgent);

        Task<WebRuntimeDeviceState> EnrollDeviceAsync(string candidateDeviceKey, string ipAddress, string userAgent);

        Task<long?> RecordConnectAsync(string instanceId, int deviceId, int? userId = null);

        Task<WebRuntimeUserState> ResolveUserAsync(string presentedTokenKey, string instanceId, string ipAddress, string userAgent);

        Task<WebRuntimeUserLoginResult> LoginUserAsync(string userName, string password, string instanceId, string ipAddress, string userAgent);

        Task RevokeUserTokenAsync(string presentedTokenKey);

        Task RecordDisconnectAsync(long connectionId);

        Task<bool> RecordDeniedAsync(string instanceId, int deviceId);

        /// <summary>
        /// This is the only synchronous member, so callers check license waiting without awaiting.
        /// </summary>
        bool IsWaitingForLicense(int deviceId);
    }
}
