/*
 * Sends a runtime instance's running state and viewer count; isStarting defaults to false.
 */
namespace Obdenix.HUB.BLL.SignalR.Services.WebRuntimes
{
    public interface ISignalrWebRuntimeNotificationService
    {
        Task SendWebRuntimeStateUpdatedNotificationAsync(string applicationId, string instanceId, bool isRunning, int connectedViewers, bool isStarting = false);
    }
}
