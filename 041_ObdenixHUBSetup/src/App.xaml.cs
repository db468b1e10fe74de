using System.Reflection;
using System.Windows;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Windows;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup;

/// <summary>
/// Installer entry: starts the log, holds the wizard's shared state and opens the wizard window.
/// </summary>
public partial class App : Application
{
    private static ManifestInfo _setupInfo;

    /// <summary>Every page reads and writes its answers here; ToPlan() freezes them for the run.</summary>
    public static WizardState State { get; } = new();

    /// <summary>The setup manifest embedded in this assembly, loaded on first use.</summary>
    public static ManifestInfo SetupInfo => _setupInfo ??= ManifestInfo.LoadFromEmbeddedResource(
        Assembly.GetExecutingAssembly(), "Obdenix.HUB.Setup.manifest.json");

    /// <summary>True while the setup pipeline runs.</summary>
    public static bool InstallInProgress { get; set; }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        LogService.Initialize(null, false, "ObdenixHubSetup");
        DispatcherUnhandledException += (_, args) => LogService.LogError("Unhandled dispatcher exception", args.Exception);

        State.ProductName = SetupInfo.ProductName ?? State.ProductName;
        State.ProductVersion = SetupInfo.ProductVersion ?? State.ProductVersion;
        State.ProductPublisher = SetupInfo.Publisher ?? State.ProductPublisher;
        State.ProductWebSite = SetupInfo.ProductWebSite ?? State.ProductWebSite;
        LogService.Log("Setup starting. Version " + State.ProductVersion + ".");

        new MainWindow().Show();
    }
}
