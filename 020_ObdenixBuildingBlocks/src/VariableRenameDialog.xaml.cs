/*
 * Modal window for entering a variable name. The text box is filled with the default name. While
 * it is empty, the OK button is disabled and the box turns red. OK sets a true dialog result only
 * for a non-empty name; otherwise the workspace shows an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    public partial class VariableRenameDialog : Window, IVariableRenameDialog
    {
        private Workspace _workspace;

        public string NewName
        {
            get => this.NewNameBox.Text;
        }

        public VariableRenameDialog(Workspace workspace, string defaultName)
        {
            InitializeComponent();

            _workspace = workspace;
            // A null default name shows as an empty box.
            this.NewNameBox.Text = defaultName ?? string.Empty;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            // With all text selected, typing replaces the default name at once.
            this.NewNameBox.SelectAll();
            this.NewNameBox.Focus();
        }

        private void OnNewNameBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.NewNameBox.Text.Length == 0)
            {
                this.OkButton.IsEnabled = false;
                this.NewNameBox.Background = Brushes.Red;
            }
            else
            {
                this.OkButton.IsEnabled = true;
                this.NewNameBox.Background = null;
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // If OK is clicked while the text is empty, an error is shown through the workspace
            // and the dialog stays open; setting DialogResult closes it.
            if (this.NewName.Length == 0)
            {
                _workspace.ShowErrorMessageBox("Variable must be defined.");
            }
            else
            {
                this.DialogResult = true;
            }
        }
    }
}
