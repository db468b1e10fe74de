using MoonSharp.Interpreter.Interop;
using Obdenix.Common;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

/// <summary>
/// Network data element exposed to Lua directly; host name and IPv4 come from
/// RuntimeApplicationData, adapter members are refused.
/// </summary>
internal class NetworkElement : DataElement
{
    [MoonSharpVisible(true)] public string HostName
    {
        // Falls back to an empty string so scripts never receive nil.
        get { return RuntimeApplicationData.AssociatedHostname ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddress
    {
        get { return RuntimeApplicationData.AssociatedAddress ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddressLan
    {
        // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
        get { return FlowNetworkAccess.Deny(nameof(HostIpAddressLan)); }
    }

    [MoonSharpVisible(true)] public string HostIpAddressWlan
    {
        // A Hub server has no single WLAN adapter to report - see FlowNetworkAccess.
        get { return FlowNetworkAccess.Deny(nameof(HostIpAddressWlan)); }
    }

    [MoonSharpVisible(true)] public string HostIpAddressWifi
    {
        // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
        get { return FlowNetworkAccess.Deny(nameof(HostIpAddressWifi)); }
    }

    [MoonSharpVisible(true)] public string HostMacAddressLan
    {
        // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
        get { return FlowNetworkAccess.Deny(nameof(HostMacAddressLan)); }
    }

    [MoonSharpVisible(true)] public string HostMacAddressWiFi
    {
        // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
        get { return FlowNetworkAccess.Deny(nameof(HostMacAddressWiFi)); }
    }
}
