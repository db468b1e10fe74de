/*
 * Lets the user pick local or AD user authentication and keeps the choice in the shared App.State.
 * Each radio button's Checked handler writes its own mode, and Next marks the mode as provided
 * before moving on through WizardNavigator.
 */
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.HUB.Setup.Pages;

public partial class UserAuthenticationPage : Page
{
    public UserAuthenticationPage()
    {
        this.InitializeComponent();

        // Any mode other than LocalUsers preselects the AD option, so one button is checked
        // whenever the page opens.
        if (App.State.UserAuthMode == UserAuthMode.LocalUsers)
            LocalUsersRadio.IsChecked = true;
        else
            AdUsersRadio.IsChecked = true;
    }

    private void AdUsersRadio_Checked(object sender, RoutedEventArgs e)
    {
        App.State.UserAuthMode = UserAuthMode.AdUsers;
    }

    private void LocalUsersRadio_Checked(object sender, RoutedEventArgs e)
    {
        App.State.UserAuthMode = UserAuthMode.LocalUsers;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.NavigationService?.CanGoBack == true)
            this.NavigationService.GoBack();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Explicit user action — the selection counts as provided.
        App.State.UserAuthModeProvided = true;
        this.NavigationService?.Navigate(WizardNavigator.AfterUserAuthentication());
    }
}
