/*
 * Asks whether error feedback may be sent. When OK is pressed it stores the checkbox state and
 * closes with that same state as the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for ErrorFeedbackConfirmationDialog.xaml
    /// </summary>
    public partial class ErrorFeedbackConfirmationDialog : Window
    {
        public ErrorFeedbackConfirmationDialog()
        {
            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // An indeterminate (null) checkbox counts as unchecked.
                var value = FeedbackCheckBox.IsChecked == true;
                SettingsHelper.SaveErrorFeedbackFlag(value);
                DialogResult = value;
            });
        }
    }
}
