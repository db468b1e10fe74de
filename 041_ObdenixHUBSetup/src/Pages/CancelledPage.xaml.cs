using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Pages;

public partial class CancelledPage : Page
{
    public CancelledPage()
    {
        InitializeComponent();

        // Services that are still held back are named here — the user must not be told "cancelled cleanly" while their services do not run.
        var summary = "See the setup log for details:\n" + LogService.LogFilePath;
        // Held-back service lines come first, so they show above the log path.
        var held = ServiceStartGuard.HeldIncomplete();
        if (held.Count > 0)
            summary = string.Join("\n", held.Select(ServiceStartGuard.Describe)) + "\n\n" + summary;

        // Where a restore point of the previous installation exists, name it too.
        var restorePoint = App.State.DescribeBackupRestorePoint();
        if (restorePoint is not null) summary += "\n\n" + restorePoint;

        SummaryText.Text = summary;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Exit code 1 tells the caller that setup did not complete.
        Application.Current.Shutdown(1);
    }
}
