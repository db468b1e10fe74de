using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.Uninstaller.Pages;

public partial class MainPage
{
    /// <summary>
    /// A manifest with components goes through the selection page; one that cannot be read or
    /// has none keeps the plain flow, whose progress page reports a broken manifest.
    /// </summary>
    partial void ChooseComponentsPage(ref System.Windows.Controls.Page next)
    {
        var manifestPath = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(System.Environment.ProcessPath)!, "uninstall.json");
        var manifest = UninstallManifestCompatibility.Load(manifestPath, App.ProductVersion).Manifest;
        if (manifest is { Components.Count: > 0 })
            next = new ComponentsPage(manifest);
    }
}
