using Obdenix.Runtime.Scripting;
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

internal class RuntimeUserData : ComplexElementUserData<RuntimeApplicationDataModel>
{
    /// <summary>
    /// A null model is replaced with a fresh RuntimeApplicationDataModel for the base, but
    /// NetworkData is still built from the null network element and reports empty strings.
    /// </summary>
    public RuntimeUserData(RuntimeApplicationDataModel value)
        : base(value ?? new RuntimeApplicationDataModel())
    {
        NetworkData = new NetworkElementUserData(value?.NetworkData);

        // The member cache is filled once and later instances reuse it while CachedMembersUsed is
        // set.
        if (!CachedMembersUsed)
        {
            UpdateMemberCache();
        }
    }

    [MoonSharpVisible(true)] public string ObdenixID
    {
        get { return Value?.ObdenixId ?? string.Empty; }
    }

    /// <summary>
    /// Hands scripts the raw network model, so reading its adapter members goes through
    /// FlowNetworkAccess.Deny and logs the one-time warning.
    /// </summary>
    [MoonSharpVisible(true)] public RuntimeApplicationDataModel.NetworkElementDataModel Network
    {
        get { return Value.NetworkData; }
    }

    /// <summary>
    /// Wrapper whose getters return empty strings instead of failing when the network element is
    /// null.
    /// </summary>
    [MoonSharpVisible(true)] public NetworkElementUserData NetworkData { get; }

    /// <summary>
    /// Local time of the server running the flow, read fresh on every access.
    /// </summary>
    [MoonSharpVisible(true)] public DateTime CurrentTime
    {
        get { return DateTime.Now; }
    }

    [MoonSharpVisible(true)] public DateTime CurrentUtcTime
    {
        get { return DateTime.UtcNow; }
    }
}

/// <summary>
/// Lua-facing view of the network element; any member can be read with a null element and yields an
/// empty value.
/// </summary>
public class NetworkElementUserData(
    RuntimeApplicationDataModel.NetworkElementDataModel networkElement)
{
    private readonly RuntimeApplicationDataModel.NetworkElementDataModel _networkElement = networkElement;

    [MoonSharpVisible(true)]
    public DynValue Networks
    {
        // Logs the warning once per member name and returns nil, unlike the model's Networks,
        // which returns an empty table.
        get
        {
            FlowNetworkAccess.Deny("Networks");
            return DynValue.Nil;
        }
    }

    [MoonSharpVisible(true)] public string HostName
    {
        get { return _networkElement?.HostName ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddress
    {
        get { return _networkElement?.HostIpAddress ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddressLan
    {
        // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
        get { return _networkElement?.HostIpAddressLan ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddressWlan
    {
        // A Hub server has no single WLAN adapter to report - see FlowNetworkAccess.
        get { return _networkElement?.HostIpAddressWlan ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostIpAddressWifi
    {
        // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
        get { return _networkElement?.HostIpAddressWifi ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostMacAddressLan
    {
        // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
        get { return _networkElement?.HostMacAddressLan ?? string.Empty; }
    }

    [MoonSharpVisible(true)] public string HostMacAddressWiFi
    {
        // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
        get { return _networkElement?.HostMacAddressWiFi ?? string.Empty; }
    }
}
