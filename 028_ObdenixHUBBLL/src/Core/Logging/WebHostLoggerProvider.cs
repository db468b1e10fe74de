using Obdenix.HUB.Flows.Common.Logging;

namespace Obdenix.HUB.BLL.Core.Logging;

/// <summary>
/// The web host's logger: the shared host logger, writing one file per severity under the
/// application folder's logs folder, where <see cref="LogHelper"/> reads them back.
/// </summary>
public static class WebHostLoggerProvider
{
    public static Serilog.Core.Logger CreateLogger() => HostLoggerProvider.CreateLogger(LogHelper.LoggingPath);
}
