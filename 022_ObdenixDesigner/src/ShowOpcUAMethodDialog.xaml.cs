/*
 * Displays the given method element through data binding by making it the window's DataContext; OK
 * just closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{

    public partial class ShowOpcUAMethodDialog : Window
    {
        internal ShowOpcUAMethodDialog(OpcUAListElementMethodInfo element)
        {
            InitializeComponent();

            DataContext = element;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            DialogResult = true;
        });
    }
}
