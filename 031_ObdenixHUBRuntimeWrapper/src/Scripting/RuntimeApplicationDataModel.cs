using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

/// <summary>
/// Data element behind the Lua Runtime global; its getters read RuntimeApplicationData on each call
/// and never return null.
/// </summary>
public class RuntimeApplicationDataModel
    : DataElement
{
    public RuntimeApplicationDataModel()
    {

    }

    public string ObdenixId
    {
        get { return RuntimeApplicationData.ObdenixId ?? string.Empty; }
    }

    /// <summary>
    /// Created once with the model and shared by every reader of this instance.
    /// </summary>
    public NetworkElementDataModel NetworkData { get; } = new NetworkElementDataModel();

    /// <summary>
    /// Host name and IPv4 come from the Hub server itself; every adapter-specific member is refused
    /// through FlowNetworkAccess and reads as empty.
    /// </summary>
    public class NetworkElementDataModel
        : DataElement
    {
        public string HostName
        {
            get { return RuntimeApplicationData.AssociatedHostname ?? string.Empty; }
        }

        public string HostIpAddress
        {
            get { return RuntimeApplicationData.AssociatedAddress ?? string.Empty; }
        }

        public string HostIpAddressLan
        {
            // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
            get { return FlowNetworkAccess.Deny(nameof(HostIpAddressLan)); }
        }

        public string HostIpAddressWlan
        {
            // A Hub server has no single WLAN adapter to report - see FlowNetworkAccess.
            get { return FlowNetworkAccess.Deny(nameof(HostIpAddressWlan)); }
        }

        public string HostIpAddressWifi
        {
            // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
            get { return FlowNetworkAccess.Deny(nameof(HostIpAddressWifi)); }
        }

        public string HostMacAddressLan
        {
            // A Hub server has no single LAN adapter to report - see FlowNetworkAccess.
            get { return FlowNetworkAccess.Deny(nameof(HostMacAddressLan)); }
        }

        public string HostMacAddressWiFi
        {
            // A Hub server has no single Wi-Fi adapter to report - see FlowNetworkAccess.
            get { return FlowNetworkAccess.Deny(nameof(HostMacAddressWiFi)); }
        }

        public DynValue Networks
        {
            get
            {
                // The returned empty string is discarded; the call is made only for the one-time
                // warning.
                FlowNetworkAccess.Deny(nameof(Networks));

                // Always empty - an empty table, never a null reference.
                return DynValue.NewTable(new Table(null));
            }
        }
    }
}
