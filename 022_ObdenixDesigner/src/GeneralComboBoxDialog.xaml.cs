/*
 * Asks the user to pick one string from a list, shown under a label. The first item is
 * preselected, the selection handler keeps SelectedValue current, and OK closes the dialog with a
 * true result.
 */
using Obdenix.Designer.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    public partial class GeneralComboBoxDialog : ObdenixWindow
    {
        public string SelectedValue { get; private set; }

        public GeneralComboBoxDialog(string text, List<string> list)
        {
            InitializeComponent();
            GeneralText.Content = text;
            GeneralComboBox.ItemsSource = list;
            if (list.Count > 0)
            {
                // Selecting here raises SelectionChanged, so SelectedValue is filled before any
                // user action. With an empty list it stays null.
                GeneralComboBox.SelectedIndex = 0;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void GeneralComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedValue = GeneralComboBox.SelectedValue as string;
        }
    }
}
