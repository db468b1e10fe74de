using Obdenix.Common.Logging;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Process-wide host configuration for the Web extension host (the host process's
    /// <see cref="ExtensionHostApplication.Current"/> singleton).
    /// </summary>
    internal static class WebExtensionHost
    {
        private static bool _hostConfigured;

        public static ExtensionManager Manager { get; set; }
        public static Data Data { get; set; }

        public static System.Action<string> NotifyListChanged { get; set; }

        /// <summary>Idempotently configures the process-wide host singletons (logging, push).</summary>
        public static void EnsureHostConfigured()
        {
            // The flag is set before the configuration steps run, so a failure partway through is
            // never retried; the check-and-set is not synchronized between threads.
            if (_hostConfigured) return;
            _hostConfigured = true;

            // ILoggingService: route hosted-extension log calls into this (web) host process' log.
            ExtensionHostApplication.Current.Log = new ExtensionLog().UseHostAppSink((level, message) => Obdenix.Common.Logging.Log.WriteEntryAsync(new global::Obdenix.Common.Logging.LogEntry(level.ToLogLevel(), message)), ExtensionLogLevel.Debug);
            ExtensionHostApplication.Current.MinimumLevel = ExtensionLogLevel.Information;
            // In milliseconds: 30 * 1000 is 30 seconds.
            ExtensionHostApplication.Current.ReadyTimeout = 30 * 1000;
            ExtensionHostApplication.Current.ShowConsole = false;

            // Push entrances: datasource/variable imports route their rows through the web push manager.
            ExtensionHostApplication.Current.PushFunc = WebExtensionPushManager.PushData;
        }

        /// <summary>
        /// Debug and any level not listed here map to LogLevel.Debug.
        /// </summary>
        private static LogLevel ToLogLevel(this ExtensionLogLevel value) => value switch
        {
            ExtensionLogLevel.Information => LogLevel.Information,
            ExtensionLogLevel.Warning => LogLevel.Warning,
            ExtensionLogLevel.Error => LogLevel.Error,
            ExtensionLogLevel.Critical => LogLevel.Critical,
            _ => LogLevel.Debug
        };
    }

    /// <summary>
    /// The Web host's <see cref="ExtensionManager"/>.
    /// </summary>
    internal sealed class WebExtensionManager : ExtensionManager
    {
    }
}
