using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.CommandLine;
using Obdenix.Designer.Core.SingleInstance;
using Obdenix.Designer.Themes;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    /// <summary>
    /// The Designer application: holds the state the whole program shares, the undo manager, the
    /// splash screen shown while loading, and whether it is closing because of an unhandled error.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The one undo manager of the Designer; every window records its undo actions here.
        /// </summary>
        internal static UndoManager UndoManager { get; } = new UndoManager();

        /// <summary>
        /// The splash screen while the Designer loads; null once loading is complete or when none
        /// is shown.
        /// </summary>
        public static ISplashScreen SplashScreen { get; set; }

        /// <summary>
        /// True when the Designer shuts down because of an unhandled exception; closing then skips
        /// saving the window layout and settings.
        /// </summary>
        public static bool UnhandledExceptionShutdown { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // --compile-package runs without splash or window and ends with the runner's exit code.
            if (CompilePackageCommandRunner.IsCompilePackageMode(e.Args))
            {
                Shutdown(CompilePackageCommandRunner.Run(e.Args));
                return;
            }

            // A second Designer hands the package it was started with to the first one and ends.
            if (!SingleInstanceManager.TryBecomePrimary())
            {
                SingleInstanceManager.TryForwardFileToPrimary(SingleInstanceManager.GetPackageFilePathFromArgs());
                Shutdown();
                return;
            }

            // The texts show in the language chosen last time; none saved keeps the system's.
            var language = Helpers.SettingsHelper.ReadSelectedLanguage();
            if (!string.IsNullOrEmpty(language))
            {
                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo(language);
                Obdenix.Resources.Culture = LocalizationManager.CurrentCulture;
            }

            // The block types, registered once as the compile registers them, so saved block
            // scripts load.
            Blockx.RegisterAllInExecutingAssembly(Assembly.GetExecutingAssembly());

            // SplashScreenWindow.LoadComplete shuts its own dispatcher down, so the splash runs on
            // a thread of its own.
            var splashShown = new ManualResetEventSlim();
            var splashThread = new Thread(() =>
            {
                var splash = new SplashScreenWindow();
                SplashScreen = splash;
                splash.Show();
                splashShown.Set();
                System.Windows.Threading.Dispatcher.Run();
            });
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.IsBackground = true;
            splashThread.Start();
            splashShown.Wait();

            DispatcherUnhandledException += (sender, args) =>
            {
                Helpers.LogHelper.Error(args.Exception);
                UnhandledExceptionShutdown = true;
                args.Handled = true;
                Shutdown(1);
            };

            // The theme the user chose last time; an empty or unknown name gives the default theme.
            this.ApplyTheme(Helpers.SettingsHelper.ReadSelectedTheme());

            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SingleInstanceManager.Stop();
            base.OnExit(e);
        }
    }
}
