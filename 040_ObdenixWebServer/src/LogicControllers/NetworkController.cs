using System;

namespace Obdenix.WebServer.LogicControllers;

/// <summary>
/// The network part of the web server's controllers. The box's network settings are changed by
/// the management service over its pipe, so this part holds nothing of its own.
/// </summary>
public class NetworkController : IDisposable
{
    public NetworkController(ControllerModel controllers)
    {
    }

    public void Dispose()
    {
    }
}
