using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

public partial class MainWindow
{
    /// <summary>
    /// The splash screen shown while the Designer starts (null once it is gone).
    /// </summary>
    internal SplashScreenWindow SplashScreen => App.SplashScreen as SplashScreenWindow;

    /// <summary>
    /// The building-block catalog extensions register their blocks with. The Designer's extension
    /// host takes none (its extensions bring custom lists only), so nothing sets it.
    /// </summary>
    internal object BuildingBlockManager { get; set; }

    /// <summary>
    /// The UI services extensions may use. The Designer's extension host takes none, so nothing
    /// sets it.
    /// </summary>
    internal object UIExtensionServices { get; set; }

    /// <summary>
    /// Whether the package may be uploaded back to the hub: it came from a hub file published by
    /// a user account (demo templates cannot be replaced).
    /// </summary>
    internal bool PackageIsUploadable(PackageInfo package)
    {
        return package?.ObdenixHubInfo?.ObdenixHub?.Origin?.Account?.Type == AccountTypes.User;
    }
}
