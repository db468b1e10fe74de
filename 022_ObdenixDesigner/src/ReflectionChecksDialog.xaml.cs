/*
 * Lists reflection check results in a grid. OK closes with a true result and Cancel with a false
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for ReflectionChecksDialog.xaml
    /// </summary>
    public partial class ReflectionChecksDialog : ObdenixWindow
    {
        internal ReflectionChecksDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the grid is bound.
        /// A null collection leaves the grid empty.
        /// </summary>
        internal ReflectionChecksDialog(ReflectionCheckCollection messages): this ()
        {
            if (messages != null)
            {
                ErrorsGrid.ItemsSource = messages;
            }            
        }
        
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
