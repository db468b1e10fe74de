/*
 * Tracks the machine's usable network interfaces and their IP addresses, and applies Wi-Fi and
 * IPv4 connection settings on request. The constructor fills the interface list, then the address
 * list, and subscribes to the system's address-change notification. Each notification takes the
 * semaphore through OpenInterfacesAsync and rebuilds both lists. It raises
 * NetworkEnvironmentChanged when the address set differs or was empty before. The interface list
 * is shared state guarded by a one-slot semaphore, so OpenInterfacesAsync must be paired with
 * CloseInterfaces. ConnectWifiAsync reads a string dictionary and hands off to WifiHelper by
 * method, while ProcessSetConnection applies a JSON list of IPv4 connections and returns the
 * resulting state as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Common.Types;
using Obdenix.ManagementService.Core;
using Windows.Devices.WiFi;

namespace Obdenix.ManagementService.Network;

/// <summary>
/// Manages network interfaces.
/// </summary>
public sealed class NetworkController : IDisposable {
    /// <summary>
    /// Raised from the address-change handler after both lists are rebuilt, when a connection
    /// exists and the address set changed or had been empty.
    /// </summary>
    public event EventHandler<EventArgs> NetworkEnvironmentChanged;

    private readonly ControllerModel _controllers;
    private readonly CancellationTokenSource _cts;
    /// <summary>
    /// Initial count 1 and maximum 1, so the interface list has at most one holder at a time; each
    /// WaitAsync in OpenInterfacesAsync needs exactly one Release in CloseInterfaces.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// Reflects the list as of the most recent RefreshActiveInterfaces, not a live query: true when
    /// that refresh kept at least one Ethernet or Wi-Fi interface that is up.
    /// </summary>
    public bool HasNetworkConnection => Interfaces.Count > 0;


    private List<System.Net.NetworkInformation.NetworkInterface> Interfaces { get; }
    private List<IPAddress> Addresses { get; }

    /// <summary>
    /// Initializes the network interfaces controller.
    /// </summary>
    public NetworkController(ControllerModel controllers) {
        _controllers = controllers;

        _cts = new CancellationTokenSource();

        Interfaces = new List<System.Net.NetworkInformation.NetworkInterface>();
        Addresses = new List<IPAddress>();

        // Interfaces must be refreshed before addresses, because RefreshActiveAddresses reads IP
        // properties from the interface list and returns early when it is empty.
        RefreshActiveInterfaces();
        RefreshActiveAddresses();

        NetworkChange.NetworkAddressChanged += OnNetworkAddressChangedAsync;
    }

    /// <summary>
    /// Declared async void because it is an event handler: exceptions must not escape to the
    /// caller, so all are caught and logged, and the semaphore is released in finally.
    /// </summary>
    private async void OnNetworkAddressChangedAsync(object sender, EventArgs e) {
        try {
            await OpenInterfacesAsync(_cts.Token).ConfigureAwait(false);
            RefreshActiveInterfaces();

            if (!HasNetworkConnection) {
                return;
            }

            // Snapshot copy taken before the refresh, since RefreshActiveAddresses clears and
            // refills the same list that would otherwise be compared with itself.
            var addressesBefore = GetAddresses();
            RefreshActiveAddresses();

            var addressesChanged = !addressesBefore.ToHashSet().SetEquals(Addresses);

            // When the snapshot was empty the event is raised even if the set is the same.
            if (!addressesChanged && addressesBefore.Length > 0) {
                return;
            }

            OnNetworkEnvironmentChanged();
        } catch (Exception ex) {
            await Log.Info(ex.ToString()).ConfigureAwait(false);
        } finally {
            CloseInterfaces();
        }
    }

    /// <summary>
    /// Gets the current local IP addresses.
    /// </summary>
    /// <returns>Current local IP addresses.</returns>
    public IPAddress[] GetAddresses() {
        // Copies into a new array so callers get a snapshot that later refreshes of Addresses do
        // not alter; the IPAddress objects themselves are the same instances.
        var result = new IPAddress[Addresses.Count];
        for (var i = 0; i < Addresses.Count; i++) {
            result[i] = Addresses[i];
        }

        return result;
    }

    /// <summary>
    /// Acquires the current list of network interfaces and allows you to enumerate through it. Must call <see cref="CloseInterfaces"/> when done. Ensure to call this function before using <see cref="Interfaces"/>.
    /// </summary>
    public async Task<List<System.Net.NetworkInformation.NetworkInterface>> OpenInterfacesAsync(CancellationToken cancellationToken) {
        // Waits until the slot is free or the token is cancelled, then returns the live list
        // rather than a copy; the caller holds the lock until CloseInterfaces.
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return Interfaces;
    }

    public void CloseInterfaces() {
        // With a maximum count of 1, releasing when the slot is already free throws
        // SemaphoreFullException.
        _semaphore.Release();
    }

    /// <summary>
    /// Tries to connect to a WLAN SSID via Wifi configurations.
    /// </summary>
    /// <param name="parameters">Dictionary of parameters.</param>
    public async Task ConnectWifiAsync(Dictionary<string, string> parameters) {
        if (parameters == null) {
            throw new ParameterMissingException("Wifi parameters");
        }

        // Method and SSID are required: a missing key makes the indexer throw
        // KeyNotFoundException, and Method text that is neither a WifiMethod name nor a number
        // makes Enum.Parse throw.
        var method = Enum.Parse<WifiMethod>(parameters["Method"]);
        var ssid = parameters["SSID"];

        // Not using Ethernet adapters, since WifiAdapters are Wifi only.
        var wifiAdapter = await WifiHelper.GetWifiAdapterAsync().ConfigureAwait(false);
        await Log.Info($"Selected WLAN adapter: {wifiAdapter.NetworkAdapter.NetworkAdapterId}").ConfigureAwait(false);
        var isHidden = GetWifiIsHidden(parameters);
        // For a hidden network the search matches an entry whose SSID is empty, while the real
        // SSID is still passed to the helper; if nothing matches, network is null and is passed on
        // as is.
        var network = wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(isHidden ? string.Empty : ssid, StringComparison.OrdinalIgnoreCase));
        switch (method) {
            case WifiMethod.Default: {
                var password = GetWifiPassword(parameters);
                var result = await WifiHelper.DefaultConnectAsync(network, password, ssid, isHidden).ConfigureAwait(false);
                // Any status other than Success becomes an exception whose message is the status
                // name.
                if (result != WiFiConnectionStatus.Success) {
                    throw new Exception(result.ToString());
                }
                break;
            }
            case WifiMethod.Enterprise: {
                var user = GetWifiUser(parameters);
                var password = GetWifiPassword(parameters);
                var domain = GetWifiDomain(parameters);
                await WifiHelper.ConnectEnterpriseAsync(network, domain, user, password, ssid, isHidden).ConfigureAwait(false);
                break;
            }
            case WifiMethod.Wps: {
                await WifiHelper.WpsConnectAsync(network).ConfigureAwait(false);
                break;
            }
            // Reached when Method parsed but is none of the three handled members, such as a
            // numeric string outside the named values.
            default: {
                throw new ArgumentOutOfRangeException(Messages.Get("Wifi_method_invalid_or_unknown"));
            }
        }
    }

    /// <summary>
    /// Tries to connect or update the given connections.
    /// </summary>
    /// <returns>A JSON with all connections as a string.</returns>
    public string ProcessSetConnection(string connectionsJsonString) {
        if (string.IsNullOrEmpty(connectionsJsonString)) {
            throw new ParameterMissingException("Connections");
        }

        // A null result, as from the JSON text null, and an empty array are both rejected.
        var connections = JsonConvert.DeserializeObject<IList<IPv4Connection>>(connectionsJsonString);
        if (connections is null || connections.Count == 0) {
            throw new ArgumentException("No connection found");
        }

        var statuses = new Dictionary<string, string>();

        // Apply
        string reason = default;
        // Applied in order, and the first failure throws with its reason, so earlier connections
        // stay applied and later ones are not tried; on success the reason becomes the status for
        // that Id, and a repeated Id keeps the last one.
        foreach (var connection in connections) {
            if (!IPv4ConnectionHelper.TrySetConnection(connection, out reason)) {
                throw new Exception(reason);
            }

            statuses[connection.Id] = reason;
        }

        // Reads the connections back after applying and attaches each stored status to the
        // matching Id; Ids no longer present are skipped, and connections not in the request keep
        // their default status.
        var currentConnections = IPv4ConnectionHelper.GetConnections();

        // Check for success
        foreach (var kvp in statuses) {
            var connectionToUpdate = currentConnections.FirstOrDefault(c => c.Id == kvp.Key);
            if (connectionToUpdate is not null) {
                connectionToUpdate.UpdateStatus = kvp.Value;
            }
        }

        // Return all, in case some connections did not change.
        return JsonConvert.SerializeObject(currentConnections);
    }

    /// <summary>
    /// Only a missing key throws; a present key is returned as is, even when its value is empty.
    /// </summary>
    private string GetWifiPassword(IReadOnlyDictionary<string, string> bodyValues) {
        if (!bodyValues.TryGetValue("Password", out var password)) {
            throw new ArgumentException(Messages.Get("Wifi_password_null"));
        }

        return password;
    }


    private bool GetWifiIsHidden(IReadOnlyDictionary<string, string> bodyValues) {
        if (!bodyValues.TryGetValue("IsHidden", out var parameter)) {
            throw new ArgumentException(Messages.Get("Wifi_ishidden_null"));
        }

        // Only a case-insensitive "true" gives true; any other present value, such as "1" or
        // "yes", gives false.
        return parameter.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    private string GetWifiUser(IReadOnlyDictionary<string, string> bodyValues) {
        if (!bodyValues.TryGetValue("User", out var user)) {
            throw new ArgumentException(Messages.Get("Wifi_user_null"));
        }

        return user;
    }

    private string GetWifiDomain(IReadOnlyDictionary<string, string> bodyValues) {
        if (!bodyValues.TryGetValue("Domain", out var domain)) {
            throw new ArgumentException(Messages.Get("Wifi_domain_null"));
        }

        return domain;
    }

    /// <summary>
    /// Clears first, so when every connection profile reports no connectivity the list stays empty
    /// and HasNetworkConnection becomes false; an empty profile list counts the same, since All is
    /// true on an empty sequence.
    /// </summary>
    private void RefreshActiveInterfaces() {
        Interfaces.Clear();

        var connectionProfiles = Windows.Networking.Connectivity.NetworkInformation.GetConnectionProfiles();
        if (connectionProfiles.All(p => p.GetNetworkConnectivityLevel() == Windows.Networking.Connectivity.NetworkConnectivityLevel.None)) {
            return;
        }

        var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
        foreach (var networkInterface in networkInterfaces) {
            if (networkInterface.OperationalStatus != OperationalStatus.Up) {
                continue;
            }

            if (
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet
                && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211
            ) {
                continue;
            }

            Interfaces.Add(networkInterface);
        }
    }

    /// <summary>
    /// Returns before clearing when no interfaces are listed, so the previous addresses stay;
    /// otherwise rebuilds the list with every IPv4 and IPv6 unicast address of each interface,
    /// link-local ones included.
    /// </summary>
    private void RefreshActiveAddresses() {
        if (Interfaces == null || Interfaces.Count == 0) {
            return;
        }

        Addresses.Clear();

        foreach (var networkInterface in Interfaces) {
            var properties = networkInterface.GetIPProperties();

            foreach (var unicastAddress in properties.UnicastAddresses) {
                if (
                    unicastAddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                    && unicastAddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6
                ) {
                    continue;
                }

                Addresses.Add(unicastAddress.Address);
            }
        }
    }

    private void OnNetworkEnvironmentChanged() {
        // The null-conditional call evaluates the delegate once, so nothing happens when there are
        // no subscribers.
        NetworkEnvironmentChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() {
        // This unsubscribes from NetworkAddressChanged, so later events no longer reach
        // OnNetworkAddressChangedAsync after dispose.
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChangedAsync;
        // The handler's cancellation token comes from _cts, so the source is disposed only after
        // the handler is unsubscribed.
        _cts?.Dispose();
        _semaphore.Dispose();
    }
}
