/*
 * Holds the process-wide logic controllers, creating Network and then Environment, each given this
 * model, and exposing the latest instance through the static Controllers property. Init creates an
 * instance only if none exists. Disposing releases both controllers.
 */
using System;

namespace Obdenix.WebServer.LogicControllers;

public class ControllerModel : IDisposable
{
    public static ControllerModel Controllers { get; private set; }

    public NetworkController Network { get; }

    public EnvironmentController Environment { get; }
    public ControllerModel()
    {
        Network = new NetworkController(this);
        Environment = new EnvironmentController(this);

        // Any direct construction replaces the static instance, not only a call to Init.
        Controllers = this;
    }

    public static void Init()
    {
        if (Controllers != null)
        {
            return;
        }

        Controllers = new ControllerModel();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            Network?.Dispose();
            Environment?.Dispose();
        }
    }
}
