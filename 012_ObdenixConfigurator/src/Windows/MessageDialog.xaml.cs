/*
 * Shows a modal message with a coloured severity dot, an optional detail line, and either an OK
 * button or Yes and No buttons. Confirm and Notify both go through Show. Show builds the dialog,
 * gives it the owner window only when that window is loaded and otherwise centres it on screen,
 * then shows it modally.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Configurator.Windows
{
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// Static brushes, shared by every dialog instance.
        /// </summary>
        private static readonly Brush InfoBrush = new SolidColorBrush(Color.FromRgb(45, 107, 230));
        private static readonly Brush WarningBrush = new SolidColorBrush(Color.FromRgb(224, 155, 30));
        private static readonly Brush ErrorBrush = new SolidColorBrush(Color.FromRgb(231, 76, 60));
        private static readonly Brush SuccessBrush = new SolidColorBrush(Color.FromRgb(26, 138, 74));

        private MessageDialog(string title, string message, string detail, MessageSeverity severity, bool yesNo)
        {
            InitializeComponent();
            Title = title;
            TitleLabel.Content = title;
            MessageText.Text = message;
            // Info, and any unlisted severity, use the info brush.
            SeverityDot.Fill = severity switch
            {
                MessageSeverity.Warning => WarningBrush,
                MessageSeverity.Error => ErrorBrush,
                MessageSeverity.Success => SuccessBrush,
                _ => InfoBrush,
            };

            // The detail line stays hidden unless detail has text.
            if (!string.IsNullOrEmpty(detail))
            {
                DetailText.Text = detail;
                DetailText.Visibility = Visibility.Visible;
            }

            // Yes/No mode shows both buttons and collapses OK.
            if (yesNo)
            {
                YesButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Visible;
                OkButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog and becomes the value ShowDialog returns.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e) => DialogResult = true;
        private void No_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try { DragMove(); } catch { /* Dragging is best-effort. */ }
            }
        }

        /// <summary>Shows a dialog with Yes and No, returning true on Yes.</summary>
        public static bool Confirm(Window owner, string title, string message,
            MessageSeverity severity = MessageSeverity.Warning, string detail = null)
        {
            // Only Yes returns true. Closing the dialog any other way counts as No.
            return Show(owner, title, message, detail, severity, yesNo: true) == true;
        }

        /// <summary>Shows an informational dialog with a single OK button.</summary>
        public static void Notify(Window owner, string title, string message,
            MessageSeverity severity = MessageSeverity.Info, string detail = null)
        {
            // The result is ignored because the dialog only has OK.
            Show(owner, title, message, detail, severity, yesNo: false);
        }

        private static bool? Show(Window owner, string title, string message, string detail,
            MessageSeverity severity, bool yesNo)
        {
            var dlg = new MessageDialog(title, message, detail, severity, yesNo);
            // WPF cannot set as owner a window that has not been shown, so an unloaded or null
            // owner falls back to centring on screen.
            if (owner != null && owner.IsLoaded)
                dlg.Owner = owner;
            else
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return dlg.ShowDialog();
        }
    }
}
