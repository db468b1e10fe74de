using System;

namespace Obdenix.ExtensionKit;

/// <summary>
/// Log levels from verbose to critical, as an extension and its hosts write them.
/// </summary>
public interface ILoggingService
{
    void Verbose(string message);

    void Info(string message);

    void Warning(string message);

    void Warning(string message, Exception exception);

    void Error(string message);

    void Error(string message, Exception exception);

    void Critical(string message);

    void Critical(string message, Exception exception);
}
