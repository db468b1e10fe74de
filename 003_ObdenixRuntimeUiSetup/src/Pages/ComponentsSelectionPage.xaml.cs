/*
 * Components step of the WPF setup wizard: three option check boxes are filled from static App
 * fields and written back to them when Next is pressed, before moving on to the install path page.
 * Pressing Back or Close leaves the App fields unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.UiSetup.Pages;

public partial class ComponentsSelectionPage : Page
{
    public ComponentsSelectionPage()
    {
        InitializeComponent();
        this.VersionLabel.Content = "Version " + App.SetupInfo.Version;
        // Seeding from App means a new instance of this page shows the choices saved from an
        // earlier pass through the wizard.
        this.CreateStartMenuShortcutsCheckBox.IsChecked = App.CreateStartMenuShortcuts;
        this.AddToStartupCheckBox.IsChecked = App.AddToStartup;
        this.BlockUnencryptedConnectionCheckBox.IsChecked = App.BlockUnencryptedConnection;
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
        // IsChecked is a nullable bool, so an undetermined (null) box counts as false.
        App.CreateStartMenuShortcuts = this.CreateStartMenuShortcutsCheckBox.IsChecked ?? false;
        App.AddToStartup = this.AddToStartupCheckBox.IsChecked ?? false;
        App.BlockUnencryptedConnection = this.BlockUnencryptedConnectionCheckBox.IsChecked ?? false;
        this.NavigationService.Navigate(new InstallPathSelectionPage());
    }
}
