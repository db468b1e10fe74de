/*
 * Declares the contract for a hosted MQTT server: it can be started on an optional port and
 * reports its enabled, running, TLS, address and error state.
 */
namespace Obdenix.HUB.BLL.Abstractions
{
    public interface IMqttHubServer
    {
        Task StartServerAsync(int? port = null);

        bool IsServerEnabled { get; set; }

        string ErrorMessage { get; }

        bool IsRunning { get; }

        string? MQTTServer { get; }

        bool IsSecureChannel { get; }

        int MQTTServerPort { get; }
    }
}
