/*
 * Shows a line of text with the current preview row limit and opens a dialog on click to change
 * it. On load, the text is filled from the stored preview count. After the modal dialog closes
 * with a true result, the text is refilled from the dialog's SelectedLimit. A false or null result
 * leaves the text unchanged.
 */
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Input;


namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for PreviewLimitControl.xaml
    /// </summary>
    internal partial class PreviewLimitControl : UserControl
    {
        private Window _parentWindow;


        public PreviewLimitControl()
        {
            InitializeComponent();
            // Looked up once at construction and then reused as the dialog owner.
            _parentWindow = this.GetParentOfBaseType<Window>();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ObjectExtensions.TryRun(this, () =>
            {
                LimitTextBox.Text = ResourcesHelper.GetValue("_General_PreviewIsLimitedTo_0_Rows", SettingsHelper.ReadPreviewDataCount());
            });
        }

        private void ChangeLimit_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dialog = new ChangePreviewLimitDialog
            {
                Owner = _parentWindow
            };
            var result = dialog.ShowDialog();
            if (result.GetValueOrDefault() == false)
            {
                return;
            }

            LimitTextBox.Text = ResourcesHelper.GetValue("_General_PreviewIsLimitedTo_0_Rows", dialog.SelectedLimit);
        }
    }
}
