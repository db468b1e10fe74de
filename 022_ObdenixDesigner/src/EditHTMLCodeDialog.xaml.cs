/*
 * Shows HTML text in an editable box and returns the edited text through HTMLCode when OK is
 * pressed, while Cancel closes with a false result and leaves HTMLCode as it was given.
 */
using Obdenix.Designer.Controls;
using System;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditHTMLCodeDialog.xaml
    /// </summary>
    public partial class EditHTMLCodeDialog : ObdenixWindow
    {
        public String HTMLCode { get; set; }

        internal EditHTMLCodeDialog(String htmlcode)
        {
            InitializeComponent();
            // A null argument becomes a single space, so HTMLCode is not null after construction.
            HTMLCode = htmlcode ?? " ";
            HtmlTextBox.SetText(HTMLCode);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.HTMLCode = this.HtmlTextBox.GetText();
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
