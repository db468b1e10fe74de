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

        /// <summary>
        /// Exits before anything has been removed, so no cleanup is scheduled.
        /// </summary>
        private void CloseButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
           global::System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Removal begins only once ProgressPage has loaded, not when this button is clicked.
        /// </summary>
        private void StartButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            this.NavigationService.Navigate(new ProgressPage());
        }
    }
}

#pragma warning restore 1591
