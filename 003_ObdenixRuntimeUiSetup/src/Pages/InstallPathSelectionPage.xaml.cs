/*
 * Install folder step: the user edits or browses for a path, and the path is stored in
 * App.InstallPath. Next then checks whether any process named Obdenix.Runtime.Wpf exists. If one
 * does, the wizard goes to the page that closes it. If none does, it goes straight to the progress
 * page that runs the install.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FormsFolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using FormsDialogResult = System.Windows.Forms.DialogResult;

namespace Obdenix.Runtime.UiSetup.Pages;

public partial class InstallPathSelectionPage : Page
{
    public InstallPathSelectionPage()
    {
        InitializeComponent();
        // The default comes from the installer section of the setup info; if Installer or its
        // DefaultInstallPath is null, a fixed Program Files folder is used.
        this.InstallPathTextBox.Text = App.SetupInfo.Installer?.DefaultInstallPath ?? "C:\\Program Files\\Obdenix";
        // Stored at once, so App.InstallPath holds the shown default even before Next is pressed.
        App.InstallPath = this.InstallPathTextBox.Text;
        this.VersionLabel.Content = "Version " + App.SetupInfo.Version;
    }

    private void SelectPathButton_Click(object sender, RoutedEventArgs e)
    {
        FormsFolderBrowserDialog folderBrowserDialog = new FormsFolderBrowserDialog();
        folderBrowserDialog.SelectedPath = this.InstallPathTextBox.Text;
        folderBrowserDialog.Description = "Please select the directory for the Obdenix Runtime installation.";
        // If the dialog is cancelled, the text box keeps its previous path.
        if (folderBrowserDialog.ShowDialog() == FormsDialogResult.OK)
        {
            this.InstallPathTextBox.Text = folderBrowserDialog.SelectedPath;
        }
    }
    
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.NavigationService.CanGoBack)
        {
            this.NavigationService.GoBack();
        }
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Trailing backslashes are removed because later code appends "\Runtime\..." and
        // "\*_backup" to this path; for example "C:\Tools\Obdenix\" becomes "C:\Tools\Obdenix".
        string selectedPath = this.InstallPathTextBox.Text.TrimEnd('\\');
        App.InstallPath = selectedPath;

        // Only whether any process was found is kept; the Process objects are disposed right away.
        var runningProcesses = Process.GetProcessesByName("Obdenix.Runtime.Wpf");
        var hasRunningProcesses = runningProcesses.Any();
        foreach (var process in runningProcesses)
            process.Dispose();

        if (hasRunningProcesses)
            this.NavigationService.Navigate(new RuntimeRunningWarningPage());
        else
            this.NavigationService.Navigate(new SetupProgressPage());
    }
}
