using System.Net;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Server;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Serilog;

namespace Obdenix.HUB.MQTT;

/// <summary>
/// The hub's MQTT broker. It runs while enabled; a start stops a running broker first, so a new
/// port takes effect. A value published to a variable's topic ("key\variable") becomes that
/// variable's stored value and is handed on to the MQTT data exchange.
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
        _mqttServer.InterceptingPublishAsync += StoreVariableValueAsync;
    }

    /// <summary>
    /// Stores a published value on the variable of that topic when its constraints allow it. A
    /// topic with no variable stays unstored.
    /// </summary>
    private async Task StoreVariableValueAsync(InterceptingPublishEventArgs eventArgs)
    {
        var topic = eventArgs.ApplicationMessage.Topic;
        var value = eventArgs.ApplicationMessage.ConvertPayloadToString();
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            var (_, error) = await database.MqttVariableRepository.AddOrEditVariableAsync(topic.Split('\\')[0], topic, value, null).ConfigureAwait(false);
            if (error != null)
            {
                Log.Warning("MQTT value for {Topic} refused: {Error}", topic, error);
                return;
            }

            await database.SaveChangesAsync().ConfigureAwait(false);
            var variable = await database.MqttVariableRepository.FirstOrDefaultAsync(v => v.Topic == topic).ConfigureAwait(false);
            if (variable != null)
            {
                await scope.ServiceProvider.GetRequiredService<IMqttDataExchangeService>().PublishVariableValueAsync(variable, variable.LastValue).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not store the MQTT value for {Topic}", topic);
        }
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
