namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Runs an extension inside the host's own process instead of an extension process.
/// </summary>
public interface IAppHost
{
    Task RunAsync(bool loadOnly);

    void Stop();
}
