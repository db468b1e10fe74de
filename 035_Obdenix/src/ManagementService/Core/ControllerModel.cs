using System;
using System.Threading.Tasks;
using Obdenix.ManagementService.Administration;
using Obdenix.ManagementService.Network;
using Obdenix.ManagementService.Update;

namespace Obdenix.ManagementService.Core;

/// <summary>
/// Holds the management service's controllers, which reach each other through it; Init makes the
/// shared instance once, and StartAsync starts the parts that run in the background.
/// </summary>
public class ControllerModel : IDisposable
{
    public static ControllerModel Controllers { get; private set; }

    public DeviceController Device { get; }

    public UserController Users { get; }

    public RuntimeUpdateController Update { get; }

    public NetworkController Network { get; }

    public BroadcastController Broadcast { get; }

    public UsagesController Usages { get; }

    public RuntimeObserverController RuntimeObserver { get; }

    public ControllerModel()
    {
        Device = new DeviceController(this);
        Users = new UserController(this);
        Update = new RuntimeUpdateController(this);
        Network = new NetworkController(this);
        Broadcast = new BroadcastController(this);
        Usages = new UsagesController(this);
        RuntimeObserver = new RuntimeObserverController(this);

        // The broadcast socket is bound again when the network interfaces change.
        Network.NetworkEnvironmentChanged += async (_, _) => await Broadcast.RestartAsync().ConfigureAwait(false);

        Controllers = this;
    }

    /// <summary>
    /// Creates the shared instance only once; later calls keep the existing one.
    /// </summary>
    public static void Init()
    {
        if (Controllers != null)
        {
            return;
        }

        Controllers = new ControllerModel();
    }

    /// <summary>
    /// Finishes a pending device rename, then starts the broadcast and the usages servers.
    /// </summary>
    public async Task StartAsync()
    {
        await Device.CheckAndExecuteRenameFileAsync().ConfigureAwait(false);
        Broadcast.Start();
        await Usages.StartServerAsync().ConfigureAwait(false);
    }

    public void Dispose()
    {
        Network?.Dispose();
        Broadcast?.Dispose();
        Usages?.Dispose();
        GC.SuppressFinalize(this);
    }
}
