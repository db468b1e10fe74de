using System;

namespace Obdenix.WebServer.Core.Proxy;

/// <summary>
/// Tells the parts that hold an HTTP client that the box's proxy settings were changed.
/// </summary>
public static class ProxyManager
{
    public static event EventHandler ProxyChanged;

    public static void RaiseProxyChangedEvent() => ProxyChanged?.Invoke(null, EventArgs.Empty);
}
