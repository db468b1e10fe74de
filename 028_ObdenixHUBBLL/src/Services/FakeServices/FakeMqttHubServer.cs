/*
 * Presents an MQTT hub server that never runs: fixed placeholder values, port 0, an empty error
 * message and a start call that completes immediately.
 */
using Obdenix.HUB.BLL.Abstractions;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeMqttHubServer : IMqttHubServer
{
    public string ErrorMessage => string.Empty;
    public bool IsRunning => false;
    public bool IsServerEnabled { get; set; }
    public string MQTTServer => "dummy";
    public bool IsSecureChannel => false;
    public int MQTTServerPort => 0;
    public Task StartServerAsync(int? port = null) => Task.CompletedTask;
}
