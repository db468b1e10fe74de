/*
 * Lets the user pick which of two products, hub and API, are in scope for setup, keeping the
 * choice in the shared App.State. On a first visit the hub is checked and the API box follows
 * whether the API is already installed; later visits restore the saved choice. Next saves the
 * boxes, clears component selections for dropped products, then navigates onward.
 */
using Obdenix.HUB.Setup.Services;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.HUB.Setup.Pages
{
    public partial class ProductSelectionPage : Page
    {
        public ProductSelectionPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the checkboxes exist only after it.
            ApplyDefaults();
            WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
        }

        private void ApplyDefaults()
        {
            if (App.State.ProductSelectionVisited)
            {
                InstallHubBox.IsChecked = App.State.HubInScope;
                InstallApiBox.IsChecked = App.State.ApiInScope;
                return;
            }

            InstallHubBox.IsChecked = true;
            InstallApiBox.IsChecked = App.State.IsApiAlreadyInstalled;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so comparing with true treats an indeterminate box as
            // unchecked.
            App.State.HubInScope = InstallHubBox.IsChecked == true;
            App.State.ApiInScope = InstallApiBox.IsChecked == true;
            // Both unchecked stops here with the visited flag still unset.
            if (!App.State.HubInScope && !App.State.ApiInScope)
            {
                StatusText.Text = "Select at least one product to set up.";
                return;
            }
            if (!App.State.HubInScope)
            {
                App.State.ClearHubComponentSelection();
            }
            if (!App.State.ApiInScope)
            {
                App.State.ClearApiComponentSelection();
            }
            // Set only after validation, so a later ApplyDefaults restores these choices instead
            // of the defaults.
            App.State.ProductSelectionVisited = true;
            StatusText.Text = string.Empty;
            NavigationService?.Navigate(WizardNavigator.AfterProductSelection());
        }
    }
}
