using System.Windows.Navigation;
using Obdenix.HUB.Setup.Pages;

namespace Obdenix.HUB.Setup.Windows;

/// <summary>
/// The wizard's frame: shows the welcome page; each page then navigates on through
/// <see cref="Services.WizardNavigator"/>.
/// </summary>
public partial class MainWindow : NavigationWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Navigate(new WelcomePage());
    }
}
