/*
 * Shows log lines in a text box and moves itself to the bottom of the current working area when it
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for LogDialog.xaml
    /// </summary>
    public partial class LogDialog : Window
    {
        public LogDialog()
        {
            this.TryRun(() => InitializeComponent());
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (WindowExtensions.TryGetCurrentWorkingArea(this, out var workingArea))
                {
                    // For example, a working area 1040 high and a window 300 high give a Top of
                    // 740.
                    Top = workingArea.Height - this.Height;
                }
            });
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnLogUpdated(LogUpdatedEventArgs e)
        {
            try
            {
                // Empty messages are skipped. Any exception while appending is swallowed so
                // logging never breaks the window.
                if(!e.Message.IsNullOrEmpty())
                {
                    // Each entry has the form timestamp|category|message. The category is padded
                    // to 12 characters so the message column lines up.
                    OutputBox.Text += $"{e.Timestamp}|{e.Category.PadRight(12)}|{e.Message}\n";

                    OutputBox.ScrollToEnd();
                }
            }
            catch
            {

            }
        }
    }
}
