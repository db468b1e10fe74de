/*
 * Lets the user pick or type an install folder, prefilled from App.InstallPath. On Next it
 * resolves the path, stores it back in App.InstallPath and routes either to the running-instance
 * warning page or straight to the progress page. Later pages read App.InstallPath, so it is set
 * before any navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Setup.Services;

namespace Obdenix.Designer.Setup.Pages
{
    public partial class InstallPathSelectionPage : Page
    {
        public InstallPathSelectionPage()
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(App.InstallPath))
            {
                InstallPathTextBox.Text = App.InstallPath;
            }

            VersionLabel.Content = $"Version {App.SetupInfo.Version}";
        }

        private void SelectPathButton_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms folder dialog is used, and it opens at whatever the text box
            // currently holds.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = InstallPathTextBox.Text;
            folderBrowserDialog.Description = "Please select the directory for the Obdenix installation.";

            // Cancelling the dialog leaves the text box unchanged.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                InstallPathTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Strip an optional trailing backslash and resolve the Designer install path.
            var userEnteredPath = InstallPathTextBox.Text.TrimEnd('\\');
            // For example, a typed C:\Apps\ becomes C:\Apps before it is resolved. The stored path
            // is the resolved one, which may differ from what was typed, so both are logged.
            App.InstallPath = App.ResolveDesignerInstallPath(userEnteredPath);
            LogService.Log($"Install path selected: {App.InstallPath} (user entered: {userEnteredPath})");

            // The check runs against the resolved path, so a running instance there is dealt with
            // before any files are touched.
            var (isRunning, runningName) = App.IsDesignerOrRuntimeRunning(App.InstallPath);
            if (isRunning)
            {
                LogService.Log("Designer or Runtime is running, showing warning page.");
                // The detected product name becomes the warning page's header text.
                NavigationService.Navigate(new DesignerRunningWarningPage(runningName));
            }
            else
            {
                NavigationService.Navigate(new SetupProgressPage());
            }
        }
    }
}
