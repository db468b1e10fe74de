/*
 * Startup first sets up logging and two unhandled-exception hooks, so any later failure in this
 * method, including the instance check and cleanup, is logged. It then takes a machine-wide
 * single-instance guard; if another holder exists it notifies the user and shuts down with code 0
 * before any task registration or window. Otherwise the guard is disposed on Exit, shared tasks
 * are registered, stale setup leftovers are purged and the main window is shown. SetupInfo and
 * ProductVersion load the embedded manifest on first use and cache it in static fields.
 */
namespace Obdenix.Configurator
{
    using System;
    using System.Reflection;
    using System.Windows;
    using ZalveLix.Tasks.Models;
    using Obdenix.Configurator.Services;
    using Obdenix.Configurator.Windows;
    using Obdenix.HUB.Setup.Services;
    using Obdenix.HUB.Setup.Shared;
    using Obdenix.HUB.Setup.Shared.Services;

    /// <summary>
    /// Application entry: sets up logging and error handling, enforces a single machine-wide
    /// instance, cleans up stale setup leftovers and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private static ManifestInfo _setupInfo;
        private static string _productVersion;
        private SingleInstanceGuard _singleInstance;

        /// <summary>The product version from the embedded manifest, or 0.0.0.0 when it has none.</summary>
        public static string ProductVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_productVersion))
                {
                    _productVersion = SetupInfo.ProductVersion;

                    if (string.IsNullOrEmpty(_productVersion))
                    {
                        _productVersion = "0.0.0.0";
                    }
                }

                return _productVersion;
            }
        }

        /// <summary>The setup manifest embedded in this assembly, loaded on first use.</summary>
        public static ManifestInfo SetupInfo
        {
            get
            {
                if (_setupInfo == null)
                {
                    _setupInfo = ManifestInfo.LoadFromEmbeddedResource(
                        Assembly.GetExecutingAssembly(),
                        "Obdenix.Configurator.manifest.json");
                }

                return _setupInfo;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LogService.Initialize(null, false, "ObdenixHubConfigurator");

            // This handler only logs. If the exception object is not an Exception, the cast gives
            // null and only the message is logged.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                LogService.LogError("Unhandled exception", args.ExceptionObject as Exception);
            };

            // UI-thread exceptions get a notice, are marked handled and then end the app with exit
            // code -1.
            this.DispatcherUnhandledException += (_, args) =>
            {
                LogService.LogError("Unhandled dispatcher exception", args.Exception);

                // The styled dialog may fail in a broken state, for example with no MainWindow
                // yet, so a plain MessageBox is the fallback.
                try
                {
                    MessageDialog.Notify(
                        this.MainWindow,
                        "Unexpected error",
                        "The configurator has to close.\n\n" + args.Exception.Message,
                        MessageSeverity.Error,
                        "Log file: " + LogService.LogFilePath);
                }
                catch
                {
                    MessageBox.Show(
                        "An unexpected error occurred and the configurator has to close.\n\n" + args.Exception.Message +
                        "\n\nLog file: " + LogService.LogFilePath,
                        "Obdenix Hub Configurator",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                // Handled stops WPF's default crash path, so Shutdown(-1) sets the exit code.
                args.Handled = true;
                this.Shutdown(-1);
            };

            this._singleInstance = SingleInstanceGuard.TryAcquire();

            // Null means another process holds the guard.
            if (this._singleInstance == null)
            {
                LogService.Log("Another configurator instance already holds the machine-wide lock; exiting.");
                // No owner is passed because no window exists yet.
                MessageDialog.Notify(
                    null,
                    "Already running",
                    "Obdenix Hub Configurator is already open, possibly in another user's session on this machine.",
                    MessageSeverity.Info,
                    null);
                this.Shutdown(0);
                // Shutdown does not leave this method, so without the return the rest of startup
                // would still run.
                return;
            }

            // This is registered only after the guard was acquired, so a null guard is never
            // disposed.
            this.Exit += (_, __) => this._singleInstance.Dispose();

            SharedTaskRegistration.RegisterAll();
            LogService.Log("Configurator starting. Version " + ProductVersion + ".");

            // Initialize must run before the purge calls, because it hands them the log and
            // warning callbacks.
            SetupCleanup.Initialize(LogService.Log, LogService.LogWarning);
            SetupCleanup.PurgeStaleBundleExtractions();
            SetupCleanup.PurgeStale7zToolFolders();

            new MainWindow().Show();
        }
    }
}
