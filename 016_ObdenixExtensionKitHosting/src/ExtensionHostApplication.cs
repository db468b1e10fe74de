/*
 * Holds application-wide settings and hooks that Extension and ExtensionCatalog read through the
 * single Current instance created in the static constructor. ReadyTimeout is in milliseconds and
 * is used only when positive.
 */
using System;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Hosting
{
    public class ExtensionHostApplication
    {
        static ExtensionHostApplication()
        {
            Current = new ExtensionHostApplication();
        }

        public static ExtensionHostApplication Current { get; }

        public ILoggingService Log { get; set; }

        public bool ShowConsole { get; set; }

        public ExtensionLogLevel MinimumLevel { get; set; } = ExtensionLogLevel.Warning;

        public Action<string, Exception> ShowFatalErrorAction { get; set; }

        public Action<string, CustomListDataServicePushInfo> PushFunc { get; set; }

        public int ReadyTimeout { get; set; } = 30000;

        public bool UseAppHost { get; set; }

        public ILoggingService AppHostLog { get; set; }

        /// <summary>
        /// Called with the pipe name, the assembly path and the class, in that order.
        /// </summary>
        public Func<string, string, string, IAppHost> CreateAppHostFunc  { get; set; }
    }
}
