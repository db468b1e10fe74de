using System;
using System.Collections.Concurrent;
using LogLevel = Obdenix.Common.Logging.LogLevel;

namespace Obdenix.WebServer.Helpers;

/// <summary>
/// Keeps a message that repeats in a loop from flooding the log: a key is let through once, then
/// again only when the given minutes have passed or the exception message changed.
/// </summary>
public static class LogLimiter
{
    private static readonly ConcurrentDictionary<string, (DateTime Time, string Message)> _lastLogged = new();

    public static bool ShouldLog(Exception exception, string key, LogLevel logLevel, int minutes)
    {
        var now = DateTime.UtcNow;
        var message = exception?.Message;
        var logKey = key + "|" + logLevel;

        if (_lastLogged.TryGetValue(logKey, out var last) && now - last.Time < TimeSpan.FromMinutes(minutes) && last.Message == message)
        {
            return false;
        }

        _lastLogged[logKey] = (now, message);
        return true;
    }
}
