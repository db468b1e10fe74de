/*
 * Edits how many rows a data preview shows. The number box starts at the stored setting. OK writes
 * the value back through SettingsHelper and closes with DialogResult true, and the close button
 * closes with false without saving.
 */
using Obdenix.Designer.Controls;
using Obdenix.Localization;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    [ExcludeFromCodeCoverage]
    [AvoidLocalization]
    partial class ChangePreviewLimitDialog : ObdenixWindow
    {
        /// <summary>
        /// Unboxes the number box's current value to int; the null-forgiving operator takes for
        /// granted that the box holds a value.
        /// </summary>
        public int SelectedLimit
        {
            get
            {
                return (int) AmountOfRowsTextBox.Value!;
            }
        }

        public ChangePreviewLimitDialog()
        {
            InitializeComponent();
            AmountOfRowsTextBox.Value = SettingsHelper.ReadPreviewDataCount();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            SettingsHelper.SavePreviewDataCount((int) AmountOfRowsTextBox.Value!);
            DialogResult = true;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }        
    }
}
