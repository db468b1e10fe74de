/*
 * Hosts the uninstaller's pages in a frame and starts with the confirmation page once the window
 * has loaded. Holding the left mouse button lets the user drag the window. During navigation it
 * slides the incoming page in from the right when leaving the confirmation page or arriving at the
 * finished page. The page from the previous navigation, kept in a field, decides which case
 * applies.
 */
#pragma warning disable 1591

namespace Obdenix.Uninstaller.Windows {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {

        public MainWindow() {
            InitializeComponent();

            this.Title = global::Obdenix.Uninstaller.App.ProductName + " Uninstaller";

            Loaded += MainWindow_Loaded;
        }

        private global::System.Windows.Controls.Frame Frame => MainFrame;

        private void MainWindow_Loaded(object sender, global::System.Windows.RoutedEventArgs e) {
            Frame.Navigate(new global::Obdenix.Uninstaller.Pages.MainPage());
        }

        private void Window_MouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ChangedButton == global::System.Windows.Input.MouseButton.Left) {
                // DragMove needs the left button to be held down, so other buttons are ignored
                // here.
                DragMove();
            }
        }
        
        /// <summary>
        /// Set on every Navigating event. It holds the page targeted by the previous navigation.
        /// </summary>
        private global::System.Windows.Controls.Page oldPage;

        private void FrameNavigating(object sender, global::System.Windows.Navigation.NavigatingCancelEventArgs e) {
            var page = e.Content as global::System.Windows.Controls.Page;
            if (oldPage is global::Obdenix.Uninstaller.Pages.MainPage ||
                page is global::Obdenix.Uninstaller.Pages.FinishedPage) {
                
                global::System.Windows.Media.Animation.ThicknessAnimation animation = new global::System.Windows.Media.Animation.ThicknessAnimation();
                animation.Duration = global::System.TimeSpan.FromSeconds(0.5);
                animation.DecelerationRatio = 0.7;
                
                animation.To = new global::System.Windows.Thickness(0, 0, 0, 0);
                // The left margin goes from 500 to 0 over half a second. It decelerates through
                // the last 70% of that time, so the page slides in from the right and eases to a
                // stop.
                animation.From = new global::System.Windows.Thickness(500, 0, 0, 0);
                
                page.BeginAnimation(global::System.Windows.FrameworkElement.MarginProperty, animation);
            }

            // Recorded even when nothing animates. For example, going from MainPage to
            // ProgressPage animates because oldPage is MainPage, and the later move to
            // FinishedPage animates because of its target.
            oldPage = page;
        }
    }
}

#pragma warning restore 1591
