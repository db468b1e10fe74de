using System;
using Obdenix.Common.Logging;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

/// <summary>
/// Warns once per member when a flow reads a network adapter member that a Hub server
/// cannot report, and yields an empty value so the flow continues.
/// </summary>
internal static class FlowNetworkAccess
{
    /// <summary>
    /// Keys compare ignoring case, so "HostIpAddressLan" and "hostipaddresslan" share one warning;
    /// the byte value is unused.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte>
        _reportedMembers = new(StringComparer.OrdinalIgnoreCase);

    public static string Deny(string memberName)
    {
        // TryAdd succeeds only for the first caller per member, even across threads, so the
        // warning is logged once per process.
        if (_reportedMembers.TryAdd(memberName, 0))
        {
            Log.Warning(
                "This flow reads runtime.network." + memberName + ". That member describes the " +
                "network adapters of a Obdenix Box, and a Hub Flow runs on the Hub server " +
                "instead, which has no single LAN or WLAN adapter to report - an empty value is " +
                "used and the flow continues. Use runtime.network.HostName or " +
                "runtime.network.HostIpAddress instead - they return the host name and IPv4 " +
                "address of the Hub server itself.");
        }

        // Always empty, whether or not a warning was logged.
        return string.Empty;
    }
}
