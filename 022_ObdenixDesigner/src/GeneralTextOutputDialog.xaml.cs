/*
 * Shows a block of text in a box that fills the grid, with a single OK button that closes it with
 * a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for GeneralTextOutputDialog.xaml
    /// </summary>
    public partial class GeneralTextOutputDialog : Window
    {
        public GeneralTextOutputDialog(string text)
        {
            this.InitializeComponent();

            this.TextBox.Text = text;
            this.TextBox.Focus();
        }

        private void OnMainGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.TextBox.Width = this.MainGrid.ActualWidth;
            // Leaves 20 units below the box and clamps at zero, because WPF rejects a negative
            // Height.
            this.TextBox.Height = Math.Max(0, this.MainGrid.ActualHeight - 20);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
