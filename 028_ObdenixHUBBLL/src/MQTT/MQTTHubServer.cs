using System.Net;
using MQTTnet.Server;
using Obdenix.HUB.BLL.Abstractions;
using Serilog;

namespace Obdenix.HUB.MQTT;

/// <summary>
/// The hub's MQTT broker. It runs while enabled; a start stops a running broker first, so a new
/// port takes effect.
/// </summary>
public class MQTTHubServer : IMqttHubServer
{
    private readonly MqttServer _mqttServer;
    private readonly MqttServerOptions _mqttServerOptions;
    private readonly IServiceProvider _serviceProvider;
    private readonly SemaphoreSlim _startLock = new(1, 1);

    public MQTTHubServer(MqttServer mqttServer, MqttServerOptions mqttServerOptions, IServiceProvider serviceProvider, bool isServerEnabled)
    {
        _mqttServer = mqttServer;
        _mqttServerOptions = mqttServerOptions;
        _serviceProvider = serviceProvider;
        IsServerEnabled = isServerEnabled;
    }

    public bool IsServerEnabled { get; set; }

    public string ErrorMessage { get; private set; } = string.Empty;

    public bool IsRunning => _mqttServer?.IsStarted == true;

    public string? MQTTServer => Dns.GetHostName();

    public bool IsSecureChannel => _mqttServerOptions?.TlsEndpointOptions?.IsEnabled == true;

    public int MQTTServerPort => _mqttServerOptions?.DefaultEndpointOptions?.Port ?? 0;

    /// <summary>
    /// Stops a running broker and starts it again when enabled, on the given port if one is
    /// given. A failed start is kept in ErrorMessage.
    /// </summary>
    public async Task StartServerAsync(int? port = null)
    {
        await _startLock.WaitAsync().ConfigureAwait(false);
        try
        {
            ErrorMessage = string.Empty;
            if (_mqttServer.IsStarted)
            {
                await _mqttServer.StopAsync().ConfigureAwait(false);
            }
            if (port.HasValue)
            {
                _mqttServerOptions.DefaultEndpointOptions.Port = port.Value;
            }
            if (IsServerEnabled)
            {
                await _mqttServer.StartAsync().ConfigureAwait(false);
                Log.Information("MQTT broker started on port {Port}", MQTTServerPort);
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            Log.Error(ex, "MQTT broker could not be started on port {Port}", MQTTServerPort);
        }
        finally
        {
            _startLock.Release();
        }
    }
}
