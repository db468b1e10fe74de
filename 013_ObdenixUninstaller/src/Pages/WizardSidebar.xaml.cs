/*
 * Sidebar control that shows the uninstaller's product version in a label.
 */
using System.Windows.Controls;

namespace Obdenix.Uninstaller.Pages;

/// <summary>
/// Wiederverwendbare Seitenleiste mit Versionsnummer.
/// </summary>
public partial class WizardSidebar : UserControl
{
    public WizardSidebar()
    {
        InitializeComponent();
        VersionLabel.Text = $"Version {Obdenix.Uninstaller.App.ProductVersion}";
    }
}
