using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Asks for the name and the type of a new variable of the blocks editor. The types are the
    /// ones the blocks check their inputs against (and the snippet tree lists typed variables by).
    /// </summary>
    internal partial class AddNewVariableDialog : Window
    {
        private static readonly string[] VariableTypes = ["String", "Number", "Boolean"];

        public AddNewVariableDialog(string defaultName)
        {
            InitializeComponent();

            VariableTypeComboBox.ItemsSource = VariableTypes;
            VariableTypeComboBox.SelectedIndex = 0;
            VariableNameTextBox.Text = defaultName ?? string.Empty;
        }

        public string VariableName => VariableNameTextBox.Text;

        public string VariableType => VariableTypeComboBox.SelectedItem as string;

        private void OnContentRendered(object sender, EventArgs e)
        {
            VariableNameTextBox.SelectAll();
            VariableNameTextBox.Focus();
        }

        private void OnVariableNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // A variable needs a name; whitespace around it is not one.
            OkButton.IsEnabled = !string.IsNullOrWhiteSpace(VariableNameTextBox.Text);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(VariableName))
            {
                DialogResult = true;
            }
        }
    }
}
