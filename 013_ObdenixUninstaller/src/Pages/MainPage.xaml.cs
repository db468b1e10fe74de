/*
 * Asks the user to confirm the uninstall. Start moves on to a component selection page when one is
 * supplied, or otherwise straight to the progress page. Close quits without removing anything.
 */
#pragma warning disable 1591

namespace Obdenix.Uninstaller.Pages {
    
    
    /// <summary>
    /// MainPage
    /// </summary>
    public partial class MainPage : global::System.Windows.Controls.Page, global::System.Windows.Markup.IComponentConnector {
        public MainPage() {
            InitializeComponent();
            versionTxtBlock.Text = "Version " + global::Obdenix.Uninstaller.App.SetupInfo.Version;
            questionText.Text = "Do you really want to uninstall the " + global::Obdenix.Uninstaller.App.ProductName + "?";
        }

        private void CloseButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
           global::System.Windows.Application.Current.Shutdown();
        }

        private void StartButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            global::System.Windows.Controls.Page next = null;
            // ChooseComponentsPage is a partial method. If no implementation is compiled in, the
            // call is removed and next stays null. Navigation then falls back to a ProgressPage
            // built without a manifest, which loads uninstall.json itself.
            ChooseComponentsPage(ref next);
            this.NavigationService.Navigate(next ?? new ProgressPage());
        }

        /// <summary>
        /// Sets the component selection page when the manifest lists components; built with the
        /// component pages only.
        /// </summary>
        partial void ChooseComponentsPage(ref global::System.Windows.Controls.Page next);
    }
}

#pragma warning restore 1591
